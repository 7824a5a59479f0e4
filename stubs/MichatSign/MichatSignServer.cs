// Stand-in for a Michat sign device on a UDP port of 127.0.0.1. It reads each datagram as one frame
// the way the Michat driver (001 DMSComms, DMSComms.Michat.MichatDmsComms) builds them:
//   message:    STX, drop address, control code 'M', text, CR, ETX, XOR of all bytes before it
//   brightness: STX, drop address, 'L', 0x02 (photocell) or 0x04 and the level as ASCII digits, ETX, XOR
// It answers ACK (0x06) for a good frame and NAK (0x15) for a bad one, stays silent for a frame
// addressed to another drop address, and reports the text or brightness it was given.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MichatSign
{
    public sealed class MichatSignServer : IDisposable
    {
        private const byte Stx = 0x02;
        private const byte Etx = 0x03;
        private const byte Cr = 0x0D;
        private const byte Ack = 0x06;
        private const byte Nak = 0x15;
        private const byte TextCommand = (byte)'M';
        private const byte BrightnessCommand = (byte)'L';
        private const byte PhotocellMode = 0x02;
        private const byte ManualMode = 0x04;

        private readonly byte _address;
        private readonly int _requestedPort;
        private readonly List<byte[]> _frames = new List<byte[]>();
        private UdpClient _udpClient;
        private Thread _thread;

        /// <summary>
        /// Port 0 takes a free port; Port tells which once started.
        /// </summary>
        public MichatSignServer(int port, byte dropAddress)
        {
            _requestedPort = port;
            _address = dropAddress;
        }

        /// <summary>
        /// Raised with one line for each frame received: what it showed or why it was refused.
        /// </summary>
        public event EventHandler<string> Shown;

        public int Port { get; private set; }

        /// <summary>
        /// Every datagram received, in order.
        /// </summary>
        public IList<byte[]> Frames
        {
            get
            {
                lock (_frames)
                {
                    return _frames.ToList();
                }
            }
        }

        public void Start()
        {
            _udpClient = new UdpClient(new IPEndPoint(IPAddress.Loopback, _requestedPort));
            Port = ((IPEndPoint)_udpClient.Client.LocalEndPoint).Port;
            _thread = new Thread(Serve) { IsBackground = true, Name = "MichatSign" };
            _thread.Start();
        }

        public void Stop()
        {
            _udpClient?.Close();
            _thread?.Join(2000);
            _udpClient = null;
            _thread = null;
        }

        public void Dispose()
        {
            Stop();
        }

        private void Serve()
        {
            var udpClient = _udpClient;
            while (true)
            {
                var remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame;
                try
                {
                    frame = udpClient.Receive(ref remote);
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }

                lock (_frames)
                {
                    _frames.Add(frame);
                }

                string line;
                byte? answer = Handle(frame, out line);
                Shown?.Invoke(this, line);
                if (answer.HasValue)
                {
                    try
                    {
                        udpClient.Send(new[] { answer.Value }, 1, remote);
                    }
                    catch (SocketException)
                    {
                    }
                    catch (ObjectDisposedException)
                    {
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the answer to send, or null for a frame that is not for this sign.
        /// </summary>
        private byte? Handle(byte[] frame, out string line)
        {
            if (frame.Length > 1 && frame[0] == Stx && frame[1] != _address)
            {
                line = $"frame for drop address {frame[1]}, not {_address}: no answer";
                return null;
            }

            string error = null;
            string shown = null;
            // The frame ends at the first ETX after the control code; the checksum byte follows it.
            int etx = frame.Length > 3 ? Array.IndexOf(frame, Etx, 3) : -1;
            if (frame.Length < 5 || frame[0] != Stx)
            {
                error = "no STX and drop address";
            }
            else if (etx < 0 || etx != frame.Length - 2)
            {
                error = etx < 0 ? "no ETX" : $"{frame.Length - etx - 2} bytes after the checksum";
            }
            else
            {
                byte xor = 0x00;
                for (int i = 0; i < etx + 1; i++)
                {
                    xor ^= frame[i];
                }

                if (xor != frame[etx + 1])
                {
                    error = $"checksum {frame[etx + 1]:X2}, expected {xor:X2}";
                }
                else if (frame[2] == TextCommand)
                {
                    shown = ReadText(frame, etx, out error);
                }
                else if (frame[2] == BrightnessCommand)
                {
                    shown = ReadBrightness(frame, etx, out error);
                }
                else
                {
                    error = $"unknown control code {frame[2]:X2}";
                }
            }

            if (error != null)
            {
                line = $"bad frame ({error}): {ToHex(frame)} -> NAK";
                return Nak;
            }

            line = shown + " -> ACK";
            return Ack;
        }

        private static string ReadText(byte[] frame, int etx, out string error)
        {
            error = null;
            if (frame[etx - 1] != Cr)
            {
                error = "no CR before ETX";
                return null;
            }

            var text = new byte[etx - 1 - 3];
            Array.Copy(frame, 3, text, 0, text.Length);
            if (text.Any(b => b < 0x20))
            {
                error = "control byte in the text";
                return null;
            }

            string shownText = Encoding.UTF8.GetString(text);
            return shownText.Length == 0 ? "text: (blank)" : $"text: \"{shownText}\"";
        }

        private static string ReadBrightness(byte[] frame, int etx, out string error)
        {
            error = null;
            int bodyLength = etx - 3;
            if (bodyLength == 1 && frame[3] == PhotocellMode)
            {
                return "brightness: photocell";
            }

            int level;
            string digits = Encoding.ASCII.GetString(frame, 4, Math.Max(bodyLength - 1, 0));
            if (bodyLength >= 2 && bodyLength <= 4 && frame[3] == ManualMode && digits.All(char.IsDigit)
                && int.TryParse(digits, out level) && level <= 255)
            {
                return $"brightness: manual {level}";
            }

            error = "bad brightness mode or level";
            return null;
        }

        private static string ToHex(byte[] bytes)
        {
            return string.Join(" ", bytes.Select(b => b.ToString("X2")));
        }
    }
}
