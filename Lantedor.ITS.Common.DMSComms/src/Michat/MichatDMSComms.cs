/*
 * Drives a line-matrix sign over UDP with a framed command protocol. Each command is STX (0x02),
 * the drop address byte, a command character and its payload, ETX (0x03), then an XOR checksum of
 * every preceding byte. SetMessage (MULTI text converted by MultiConverter) and SetBrightness
 * build such frames and hand them to SendPacket, which sends the frame and waits for a reply,
 * retrying up to MaxRetries times. Both treat a first reply byte of 0x06 as acceptance and 0x15 as
 * rejection. Several query methods return fixed values instead of asking the sign, and many others
 * throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DMSComms.Graphics;

namespace DMSComms.Michat
{
    public class MichatDmsComms : IDMSComms
    {
        /// <summary>
        /// Drop address written as the second byte of every frame, right after STX.
        /// </summary>
        private readonly byte _address;
        private readonly string _ipAddress;
        private readonly int _port;

        /// <summary>
        /// Last brightness the sign accepted; starts at manual level 1 and is replaced by
        /// SetBrightness only after a 0x06 reply.
        /// </summary>
        private BrightnessStatus _brightness = new BrightnessStatus() { Level = 1, Mode = BrightnessMode.manual };
        /// <summary>
        /// Stays null until SetLogger is called; every log call uses ?. so logging is optional.
        /// </summary>
        private ILogger _logger;

        #region Constructors

        public MichatDmsComms(string ipAddress, int port, byte dropAddress)
        {
            _ipAddress = ipAddress;
            _port = port;
            _address = dropAddress;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Used three ways in SendPacket: as the socket ReceiveTimeout, as the wait on each
        /// ReceiveAsync, and as the overall bound of one attempt.
        /// </summary>
        public int CommTimeoutMillis { get; set; } = 15000;

        /// <summary>
        /// Number of send attempts, not extra retries; with 3, the third failure that throws is
        /// rethrown to the caller.
        /// </summary>
        public int MaxRetries { get; set; } = 3;

        #endregion

        #region Private
        /// <summary>
        /// Folds the bytes with XOR from 0x00, so an empty list gives 0x00 and {0x02, 0x01} gives
        /// 0x03; callers compute it after appending ETX so the checksum covers STX through ETX.
        /// </summary>
        private static byte CalculateXor(List<byte> commandString)
        {
            byte xor = 0x00;

            foreach (byte t in commandString)
            {
                xor ^= t;
            }

            return xor;
        }

        /// <summary>
        /// Formats bytes as two-digit uppercase hex separated by spaces, for the debug log; {0x02,
        /// 0x4C} gives "02 4C" and an empty array gives "".
        /// </summary>
        private static string ToReadableByteArray(byte[] bytes)
        {
            string byteString = string.Empty;
            foreach (byte t in bytes)
            {
                byteString += $"{t:X2} ";
            }

            return byteString.Trim();
        }

        /// <summary>
        /// Returns the datagram the sign replied with, or an empty array when no attempt got a
        /// reply, so callers must check Length before reading response[0].
        /// </summary>
        private byte[] SendPacket(byte[] packet, int length = -1)
        {
            byte[] response = new byte[] { };

            // -1 means send the whole packet; a smaller length sends only that prefix.
            if (length == -1)
            {
                length = packet.Length;
            }

            var packetStr = "Attempting to send " + ToReadableByteArray(packet);
            _logger?.TraceDebug(packetStr);
            var udpClient = new UdpClient();
            if (udpClient != null)
            {
                var responseReceived = false;
                // Stops retrying as soon as one non-empty reply arrives.
                for (var retryCount = 1; !responseReceived && retryCount <= MaxRetries; retryCount++)
                {
                    CancellationTokenSource cts = null;
                    try
                    {
                        // The previous attempt closed its socket, so every retry needs a fresh
                        // UdpClient.
                        if (retryCount > 1)
                        {
                            udpClient.Close();
                            udpClient = new UdpClient();
                        }

                        // Connecting sets the default remote endpoint, which lets Send(packet,
                        // length) run without naming one.
                        udpClient.Connect(_ipAddress, _port);
                        udpClient.Client.ReceiveTimeout = CommTimeoutMillis;
                        udpClient.Send(packet, length);

                        var groupEP = new IPEndPoint(IPAddress.Parse(_ipAddress), _port);

                        var startTime = DateTime.Now;
                        TimeSpan timespan;

                        // Only lengthReceived matters for leaving the loop; the caller gets
                        // response, not this buffer.
                        byte[] buffer = new byte[1024];
                        int lengthReceived = 0;

                        //While we haven't timed out trying to receive a response from the sign.
                        while (lengthReceived == 0)
                        {
                            //Loop, watch the clock for the timeout.
                            timespan = DateTime.Now - startTime;
                            // Checked before each receive, so after one wait of CommTimeoutMillis
                            // times out, the next pass breaks out and the attempt ends.
                            if (timespan.TotalMilliseconds > CommTimeoutMillis)
                            {
                                break;
                            }

                            // A fresh receive is started on each pass; a timed-out one is left
                            // behind when the socket closes.
                            var task = udpClient.ReceiveAsync();

                            cts = new CancellationTokenSource();
                            var token = cts.Token;

                            //Because ReceiveAsync doesn't use timeouts we also have to use a cancellation token source to tell the task to stop waiting for the rest of the timeout.
                            if (task.Wait(CommTimeoutMillis, token))
                            {
                                // Buffer of the single datagram received; the first non-empty
                                // datagram ends both loops.
                                response = task.Result.Buffer;
                                if (response != null)
                                {
                                    var responseStr = "Received " + ToReadableByteArray(response);
                                    _logger?.TraceDebug(responseStr);

                                    Buffer.BlockCopy(response, 0, buffer, lengthReceived, response.Length);
                                    lengthReceived += response.Length;

                                    if (lengthReceived > 0)
                                    {
                                        responseReceived = true;
                                    }
                                }
                            }
                            else
                            {
                                _logger?.TraceDebug("Timed out waiting for response from sign.");
                                // Cancels the token after the wait has already returned false.
                                cts.Cancel();
                            }

                            cts.Dispose();
                            cts = null;
                        }
                        // Closed after every attempt, whether or not a reply came.
                        udpClient.Close();
                        udpClient.Dispose();
                    }
                    catch (Exception e)
                    {
                        _logger?.TraceError(e, "Error communicating with sign: " + e.Message);

                        // Only exceptions count toward the final failure; a plain timeout moves to
                        // the next attempt with no 5-second pause and, on the last attempt, just
                        // yields an empty result.
                        if (retryCount >= MaxRetries)
                        {
                            throw new DMSCommsException("Error communicating with sign: " + e.Message);
                        }
                        _logger?.TraceDebug($"Attempt {(retryCount + 1)} failed.  Waiting before retry.");
                        // Fixed 5-second pause only after an exception, before the next attempt.
                        Thread.Sleep(5000);
                    }
                    finally
                    {
                        // Disposes a token source left set when an exception interrupted the
                        // receive loop.
                        cts?.Dispose();
                    }
                }
            }

            udpClient.Close();

            return response;

        }

        #endregion

        #region Public

        public void Blank()
        {
            // Blanking goes through SetMessage with an empty message, so it uses the converter and
            // the full send/acknowledge exchange.
            SetMessage(new DMSMessage());
        }

        public void ConfigureFontCharacter(int FontIndex, FontChar FontChar)
        {
            throw new NotSupportedException();
        }

        public void DeleteFont(int FontIndex)
        {
            throw new NotSupportedException();
        }

        public void DeleteGraphic(int index)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns fixed values without querying the sign; it does not read _brightness.
        /// </summary>
        public BrightnessStatus GetBrightnessStatus()
        {
            return new BrightnessStatus()
            {
                Level = 1,
                Mode = BrightnessMode.manualDirect
            };
        }

        /// <summary>
        /// Always an empty message without reading the sign, so IsBlank below reflects that empty
        /// message.
        /// </summary>
        public DMSMessage GetCurrentMessage()
        {
            return new DMSMessage();
        }

        public int GetDefaultFont()
        {
            return 1;
        }

        /// <summary>
        /// Fixed geometry: one 48×7-pixel line of 5×7 characters in yellow, no beacons.
        /// </summary>
        public DisplayInfo GetDisplayInfo()
        {
            return new DisplayInfo()
            {
                DefaultForegroundColor = DMSColor.Yellow,
                CharHeightPixels = 7,
                CharWidthPixels = 5,
                ColorScheme = DmsGraphicType.colorClassic,
                HasBeacons = false,
                SignHeightPixels = 7,
                SignWidthPixels = 48,
                SignType = SignType.LineMatrix
            };
        }

        public DMSGraphics GetDMSGraphic(int index, int blockSize, bool getPixmap = true, DmsGraphicType typeOverride = default(DmsGraphicType))
        {
            throw new NotSupportedException();
        }

        public Font GetFont(int FontIndex, bool ForceFullScan)
        {
            throw new NotSupportedException();
        }

        public IEnumerable<FontEntry> GetFontList(bool CheckFullTable)
        {
            throw new NotSupportedException();
        }

        public int GetGraphicBlockSize()
        {
            throw new NotSupportedException();
        }

        public HWStatus GetHWStatus()
        {
            return new HWStatus();
        }

        public int GetMaxGraphics()
        {
            return 0;
        }

        public int GetMaxGraphicSizeBytes()
        {
            return 0;
        }

        /// <summary>
        /// Matches the 0–255 range that SetBrightness checks for non-photocell modes.
        /// </summary>
        public int GetMaxManualBrightnessLevel()
        {
            return 255;
        }

        public PixelTestResults GetPixelTestResults(Guid testGuid)
        {
            throw new NotSupportedException();
        }

        public DMSGraphics GetStoredGraphic(int number, DmsGraphicType typeOverride = default(DmsGraphicType))
        {
            throw new NotSupportedException();
        }

        public IEnumerable<DMSGraphics> GetStoredGraphics(DmsGraphicType typeOverride = default(DmsGraphicType))
        {
            return new List<DMSGraphics>();
        }

        public bool HasBeacons()
        {
            return false;
        }

        public bool IsBlank()
        {
            return (GetCurrentMessage()).IsBlank();
        }

        public Guid PerformPixelTest()
        {
            throw new NotSupportedException();
        }

        public void Reset()
        {
            // Reset only blanks the sign; no separate reset command is sent.
            Blank();
        }

        /// <summary>
        /// Example with address 0x01, manual level 128: frame 02 01 4C 04 31 32 38 03 followed by
        /// XOR 0x73.
        /// </summary>
        public void SetBrightness(BrightnessMode mode, int level)
        {
            List<byte> commandBytes = new List<byte>() { 0x02, _address };
            commandBytes.AddRange(Encoding.UTF8.GetBytes("L"));
            // Photocell mode sends mode byte 0x02 with no level, and level is not validated; any
            // other mode is sent as 0x04 plus the level.
            if (mode == BrightnessMode.photocell)
            {
                commandBytes.Add(0x02);
            }
            else
            {
                if (level < 0 || level > 255)
                {
                    throw new DMSCommsException("Invalid brightness level specified.");
                }

                commandBytes.Add(0x04);
                // Level goes out as decimal ASCII digits, one to three bytes, e.g. 7 as 0x37 and
                // 255 as 32 35 35.
                commandBytes.AddRange(Encoding.UTF8.GetBytes(string.Format("{0}", level)));
            }
            commandBytes.Add(0x03);
            byte xor = CalculateXor(commandBytes);
            commandBytes.Add(xor);
            byte[] commandPacket = commandBytes.ToArray();
            var success = false;
            var response = SendPacket(commandPacket);
            // An empty reply or a first byte other than 0x06 or 0x15 falls through to the
            // invalid-response exception below.
            if (response.Length > 0)
            {
                if (response[0] == 0x06)
                {
                    success = true;
                    _brightness = new BrightnessStatus() { Level = level, Mode = mode };
                }
                else if (response[0] == 0x15)
                {
                    throw new DMSCommsException("Error setting brightness, NACK from sign.");
                }
            }
            if (!success)
            {
                throw new DMSCommsException("Error setting brightness, invalid response from sign.");
            }
        }

        /// <summary>
        /// Accepted and ignored: no command is sent to the sign.
        /// </summary>
        public void SetCommLossTimeout(int minutes)
        {
        }

        public void SetDefaultFont(int FontIndex)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Accepted and ignored: no command is sent to the sign.
        /// </summary>
        public void SetForegroundColor24Bit(DMSColor color)
        {
        }

        /// <summary>
        /// Accepted and ignored: no command is sent to the sign.
        /// </summary>
        public void SetForegroundColorSimple(DMSColor color)
        {
        }

        public void SetLogger(ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Frame is STX, address, the converter's control code, message text, CR (0x0D), ETX and
        /// XOR; a null MsgText sends just the control code and CR.
        /// </summary>
        public void SetMessage(DMSMessage msg)
        {
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            var multiToMichatMessage = MultiConverter.MultiToMichatMsg(msg.Multi);

            string messageString = multiToMichatMessage.MsgText ?? string.Empty;
            char controlCode = multiToMichatMessage.ControlCode;

            List<byte> commandBytes = new List<byte>() { 0x02, _address };
            // The control code is a single char, one byte in UTF-8 when it is ASCII.
            commandBytes.AddRange(Encoding.UTF8.GetBytes(controlCode.ToString()));
            commandBytes.AddRange(Encoding.UTF8.GetBytes(messageString));
            commandBytes.Add(0x0D);
            commandBytes.Add(0x03);
            byte xor = CalculateXor(commandBytes);
            commandBytes.Add(xor);
            byte[] commandPacket = commandBytes.ToArray();

            byte[] response = SendPacket(commandPacket);
            if (response.Length > 0)
            {
                // 0x15 is reported as a NACK; any other non-0x06 byte is reported in hex.
                if (response[0] != 0x06)
                {
                    if (response[0] == 0x15)
                    {
                        throw new DMSCommsException("Sign returned nack from set message attempt.");
                    }
                    else
                    {
                        throw new DMSCommsException($"Sign returned unexpected response {response[0]:x}");
                    }
                }
            }
            else
            {
                // Unlike SetBrightness, an empty reply gets its own message.
                throw new DMSCommsException("Sign returned no response.");
            }
        }

        public void StoreFont(int FontIndex, Font Font)
        {
            throw new NotSupportedException();
        }

        public void StoreGraphic(DMSGraphics graphic)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
