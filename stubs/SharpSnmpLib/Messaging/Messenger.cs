// Replacement for Lextm.SharpSnmpLib (not served here): sending a request over UDP and waiting for its
// response, request ids, and the SNMPv3 discovery, which throws NotSupportedException until [SNMPV3].
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Lextm.SharpSnmpLib.Messaging
{
    public static class Messenger
    {
        private static int _requestId = Environment.TickCount & 0xFFFF;

        public static int NextRequestId
        {
            get { return Interlocked.Increment(ref _requestId) & int.MaxValue; }
        }

        /// <summary>
        /// The largest UDP payload, in bytes.
        /// </summary>
        public static int MaxMessageSize
        {
            get { return 65507; }
        }

        /// <summary>
        /// SNMPv3 engine discovery ([SNMPV3]); not supported yet.
        /// </summary>
        public static Discovery GetNextDiscovery(SnmpType type)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    /// <summary>
    /// SNMPv3 engine discovery ([SNMPV3]); not supported yet.
    /// </summary>
    public sealed class Discovery
    {
        private Discovery()
        {
        }

        public ISnmpMessage GetResponse(int timeout, IPEndPoint receiver)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public static class MessageExtension
    {
        /// <summary>
        /// Sends the request from a fresh UDP port and returns the response that carries its request id.
        /// The response is returned whatever its error status; no answer within <paramref name="timeout"/>
        /// milliseconds throws <see cref="SnmpException"/> with a <see cref="TimeoutException"/> inside.
        /// </summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver)
        {
            var bytes = request.ToBytes();
            var requestId = request.Pdu().RequestId.ToInt32();
            using (var socket = new Socket(receiver.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
            {
                try
                {
                    socket.SendTo(bytes, receiver);
                    var buffer = new byte[Messenger.MaxMessageSize];
                    var deadline = DateTime.UtcNow.AddMilliseconds(timeout);
                    while (true)
                    {
                        var left = (deadline - DateTime.UtcNow).TotalMilliseconds;
                        if (left <= 0 || !socket.Poll((int)(left * 1000), SelectMode.SelectRead))
                        {
                            throw new SnmpException(string.Format("No response from {0} within {1} ms", receiver, timeout), new TimeoutException());
                        }

                        EndPoint from = new IPEndPoint(receiver.AddressFamily == AddressFamily.InterNetworkV6 ? IPAddress.IPv6Any : IPAddress.Any, 0);
                        var count = socket.ReceiveFrom(buffer, ref from);
                        var response = MessageFactory.ParseMessage(buffer, count);
                        if (response.Pdu().TypeCode == SnmpType.ResponsePdu && response.Pdu().RequestId.ToInt32() == requestId)
                        {
                            return response;
                        }
                    }
                }
                catch (SocketException ex)
                {
                    throw new SnmpException(string.Format("Cannot reach {0}: {1}", receiver, ex.Message), ex);
                }
            }
        }
    }
}
