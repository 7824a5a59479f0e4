/*
 * Tests JsonTcpSocketParser in both roles: listening for a client on a port, and connecting out to
 * a device. The parser's event handlers push packets and errors into blocking collections, and
 * Next takes from them with a timeout, so the test thread waits for the parser's thread. Send
 * pauses after each write so the pieces of a JSON text tend to arrive as separate reads.
 */
using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Lantedor.ITS.Common.ITSCommon.DeviceComms;
using Xunit;

namespace ITSCommon.Tests
{
    public class JsonTcpTests
    {
        private readonly BlockingCollection<string> _packets = new BlockingCollection<string>();
        private readonly BlockingCollection<string> _errors = new BlockingCollection<string>();

        /// <summary>
        /// Binds to port 0 to get a free loopback port from the OS, then releases it for the parser
        /// to use.
        /// </summary>
        private static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private JsonTcpSocketParser Subscribe(JsonTcpSocketParser parser)
        {
            parser.JsonPacketReceived += (s, e) => _packets.Add(e.Json);
            // Each error is stored as its message followed by the packet text, so a check can
            // match on the message prefix.
            parser.JsonPacketError += (s, e) => _errors.Add(e.ErrorMessage + " " + e.Packet);
            return parser;
        }

        private string Next(BlockingCollection<string> items)
        {
            // TryTake waits up to 5000 ms. If nothing arrives, the test fails with "nothing
            // arrived" instead of hanging.
            Assert.True(items.TryTake(out var item, 5000), "nothing arrived");
            return item;
        }

        private static void Send(NetworkStream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
            stream.Flush();
            // The 150 ms pause keeps each chunk a separate read, so reassembly across reads is
            // exercised.
            Thread.Sleep(150);
        }

        [Fact]
        public void TwoObjectsSplitAcrossThreeReadsArriveAsTwoPackets()
        {
            var port = FreePort();
            using (var parser = Subscribe(new JsonTcpSocketParser(port)))
            {
                parser.Start();
                using (var client = new TcpClient { NoDelay = true })
                {
                    client.Connect(IPAddress.Loopback, port);
                    var stream = client.GetStream();
                    // The first object is split inside a nested value and the second inside a key;
                    // CRLF and LF both end an object. Reads 1 and 2 join into {"a":{"b":1}}, and
                    // reads 2 and 3 join into {"c":2}.
                    Send(stream, "{\"a\":{\"b\":");
                    Send(stream, "1}}\r\n{\"c\"");
                    Send(stream, ":2}\n");

                    Assert.Equal("{\"a\":{\"b\":1}}", Next(_packets));
                    Assert.Equal("{\"c\":2}", Next(_packets));

                    // A line with no object raises the no-object error. Text after a complete
                    // object first gives the packet and then the extra-data error.
                    Send(stream, "not json\n");
                    Assert.StartsWith("No Json object found.", Next(_errors));
                    Send(stream, "{\"d\":3} extra");
                    Assert.Equal("{\"d\":3}", Next(_packets));
                    Assert.StartsWith("Found extra data after last Json object.", Next(_errors));
                }
            }
        }

        [Fact]
        public void ConnectsToDeviceAndReadsItsPackets()
        {
            var device = new TcpListener(IPAddress.Loopback, 0);
            device.Start();
            try
            {
                // Here the parser dials out to the listener's port, and AcceptTcpClient waits
                // until that connection comes in.
                using (var parser = Subscribe(new JsonTcpSocketParser(IPAddress.Loopback, ((IPEndPoint)device.LocalEndpoint).Port)))
                {
                    parser.Start();
                    using (var connection = device.AcceptTcpClient())
                    {
                        // Unlike the first test, no line ending follows the object, yet it is
                        // still delivered.
                        Send(connection.GetStream(), "{\"status\":\"ok\"}");
                        Assert.Equal("{\"status\":\"ok\"}", Next(_packets));
                    }
                }
            }
            finally
            {
                device.Stop();
            }
        }
    }
}
