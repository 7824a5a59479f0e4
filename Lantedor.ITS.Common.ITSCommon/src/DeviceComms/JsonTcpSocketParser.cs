namespace Lantedor.ITS.Common.ITSCommon.DeviceComms
{
    using System;
    using System.Collections.Concurrent;
    using System.Net;
    using System.Text;
    using Lantedor.Sdk.Diagnostics.Logging.Core;
    public class JsonTcpSocketParser : TcpSocketParser
    {
        private Logger _logger = Logger.CreateClassLogger(typeof(JsonTcpSocketParser));

        // Bytes of an object still open at the end of a read, by connection, put before the next read.
        private readonly ConcurrentDictionary<string, byte[]> _openObjects = new ConcurrentDictionary<string, byte[]>();

        public JsonTcpSocketParser(int port) : base(port) { }

        public JsonTcpSocketParser(IPAddress ipAddress, int port) : base(ipAddress, port) { }

        public event EventHandler<JsonPacketReceivedEventArgs> JsonPacketReceived;

        public event EventHandler<JsonPacketErrorEventArgs> JsonPacketError;

        /// <summary>
        /// Splits a received buffer into top-level JSON objects by brace counting. Braces inside
        /// string values are counted too. An object still open at the end of the buffer waits for the
        /// connection's next read.
        /// </summary>
        protected override void DataReceived(byte[] buffer, int dataLength, string remoteHost)
        {
            // Clamps the reported length so the scan never reads past the buffer.
            dataLength = Math.Min(buffer.Length, dataLength);
            if (_openObjects.TryRemove(remoteHost, out var openObject))
            {
                var joined = new byte[openObject.Length + dataLength];
                Array.Copy(openObject, joined, openObject.Length);
                Array.Copy(buffer, 0, joined, openObject.Length, dataLength);
                buffer = joined;
                dataLength = joined.Length;
            }
            var beginCount = 0;
            var endCount = 0;
            var beginPos = -1;
            var endPos = -1;

            // Find begin and end braces "{", "}"
            for (var i = 0; i < dataLength; i++)
            {
                if (buffer[i] == '{')
                {
                    if (beginPos == -1) beginPos = i;
                    beginCount++;
                }
                else if (buffer[i] == '}' && beginPos >= 0)
                {
                    endCount++;

                    // If we have what looks like a complete outer Json packet, decode it
                    if (endCount == beginCount)
                    {
                        // Copy the data into a buffer and call the Json packet handler
                        var packetLength = i - beginPos + 1;
                        var packet = new byte[packetLength];
                        Array.Copy(buffer, beginPos, packet, 0, packetLength);
                        HandleJsonPacket(packet);

                        endPos = i;
                        beginPos = -1;
                        beginCount = 0;
                        endCount = 0;
                    }
                    else if (endCount > beginCount) // If we found more closing braces than opening, we may have a malformed Json packet
                    {
                        // beginPos is always at least 0 here, because this branch runs only after
                        // an opening brace.
                        if (beginPos < 0) beginPos = 0;

                        // Copy the data into a buffer and handle the problem
                        var packetLength = i - beginPos + 1;
                        var packet = new byte[packetLength];
                        Array.Copy(buffer, beginPos, packet, 0, packetLength);
                        HandleMalformedJson(packet, packet.Length, "Found end brace before begin brace");

                        endPos = i;
                        beginPos = -1;
                        beginCount = 0;
                        endCount = 0;
                    }
                }
            }

            // Keep an object left open for the next read, and check only what comes before it
            if (beginPos >= 0)
            {
                var rest = new byte[dataLength - beginPos];
                Array.Copy(buffer, beginPos, rest, 0, rest.Length);
                _openObjects[remoteHost] = rest;
                if (beginPos == 0)
                    return;
                dataLength = beginPos;
            }

            // If we didn't find any Json packets, there must be something wrong
            if (endPos == -1)
            {
                HandleMalformedJson(buffer, dataLength, "No Json object found.");
                return;
            }

            // If there is still data after the last Json packet, it must be something wrong
            if (endPos < dataLength - 1)
            {
                // Look ahead to see if the remaining data is "empty", which means it only contains whitespace
                for (var i = endPos + 1; i < dataLength; i++)
                {
                    if (buffer[i] == '\n' || buffer[i] == '\r') endPos++;
                }

                // If endPos still isn't the end of the data, there is still data after the last Json packet
                if (endPos < dataLength - 1)
                {
                    // Copy the data into a buffer and handle the problem
                    var errorLength = dataLength - endPos - 1;
                    var errorString = new byte[errorLength];
                    Array.Copy(buffer, endPos + 1, errorString, 0, dataLength - endPos - 1);

                    HandleMalformedJson(errorString, errorString.Length, "Found extra data after last Json object.");
                }
            }
        }

        /// <summary>
        /// Decodes the packet as ASCII and raises JsonPacketReceived. Any exception, including one
        /// thrown by a subscriber, is routed to the error path.
        /// </summary>
        private void HandleJsonPacket(byte[] packet)
        {
            try
            {
                var jsonString = Encoding.ASCII.GetString(packet, 0, packet.Length);
                _logger.TraceDebug("Tcp parser received Json string '" + jsonString + "'");
                OnJsonPacketReceived(jsonString);
            }
            catch (Exception ex)
            {
                HandleMalformedJson(packet, packet.Length, "Error handling packet: " + ex.Message);
            }
        }

        /// <summary>
        /// Logs and reports the bytes as ASCII text. Hex is used only if ASCII decoding throws.
        /// </summary>
        private void HandleMalformedJson(byte[] buffer, int dataLength, string message)
        {
            string hexString;

            try
            {
                hexString = Encoding.ASCII.GetString(buffer, 0, dataLength);
                _logger.TraceError("Tcp parser received malformed Json string '" + hexString + "'");
            }
            catch (Exception)
            {
                hexString = GetHexString(buffer, dataLength);
                _logger.TraceError("Tcp parser received malformed Json 0x'" + hexString + "'");
            }

            OnJsonPacketError(hexString, message);
        }

        private void OnJsonPacketReceived(string json)
        {
            JsonPacketReceived?.Invoke(this, new JsonPacketReceivedEventArgs { Json = json });
        }

        private void OnJsonPacketError(string packet, string message)
        {
            JsonPacketError?.Invoke(this, new JsonPacketErrorEventArgs { Packet = packet, ErrorMessage = message });
        }
    }

    public class JsonPacketReceivedEventArgs : EventArgs
    {
        public string Json { get; set; }
    }

    public class JsonPacketErrorEventArgs : EventArgs
    {
        public string Packet { get; set; }
        public string ErrorMessage { get; set; }
    }
}
