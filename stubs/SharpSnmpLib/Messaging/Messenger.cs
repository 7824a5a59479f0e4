// Replacement for Lextm.SharpSnmpLib (not served here): sending a request over UDP and waiting for its
// response, request ids, and the SNMPv3 engine discovery.
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public static class Messenger
    {
        private static int _requestId = Environment.TickCount & 0xFFFF;
        private static int _messageId = Environment.TickCount & 0xFFFF;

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
        /// An SNMPv3 engine discovery whose request carries a PDU of the given type.
        /// </summary>
        public static Discovery GetNextDiscovery(SnmpType type)
        {
            return new Discovery(Interlocked.Increment(ref _messageId) & int.MaxValue, NextRequestId, type);
        }
    }

    /// <summary>
    /// SNMPv3 engine discovery (RFC 3414 4): a reportable request with no user, engine or bindings, which the agent
    /// answers with a usmStatsUnknownEngineIDs report that carries its engine id, boots and time.
    /// </summary>
    public sealed class Discovery
    {
        private readonly SnmpMessage _request;

        internal Discovery(int messageId, int requestId, SnmpType type)
        {
            var empty = new OctetString(new byte[0]);
            var header = new V3Header(messageId, Messenger.MaxMessageSize, Levels.Reportable, empty, 0, 0, empty, empty,
                new DefaultPrivacyProvider(DefaultAuthenticationProvider.Instance));
            _request = MessageFactory.Create(header, new SnmpPdu(type, requestId, ErrorCode.NoError, 0, new Variable[0]), null);
        }

        /// <summary>
        /// Sends the discovery and returns the agent's report.
        /// </summary>
        public ISnmpMessage GetResponse(int timeout, IPEndPoint receiver)
        {
            var report = (SnmpMessage)_request.GetResponse(timeout, receiver);
            if (report.Pdu().TypeCode != SnmpType.ReportPdu || report.EngineId.GetRaw().Length == 0)
            {
                throw new SnmpException(string.Format("{0} answered the engine discovery without its engine id", receiver));
            }

            return report;
        }
    }

    public static class MessageExtension
    {
        /// <summary>
        /// Sends the request from a fresh UDP port and returns the response that carries its request id (SNMPv3: its
        /// message id). The response is returned whatever its error status; no answer within <paramref name="timeout"/>
        /// milliseconds throws <see cref="SnmpException"/> with a <see cref="TimeoutException"/> inside. An SNMPv3 report
        /// (but the one that answers a discovery) or an answer that fails the security checks throws
        /// <see cref="SnmpException"/> that names the usmStats counter.
        /// </summary>
        public static ISnmpMessage GetResponse(this ISnmpMessage request, int timeout, IPEndPoint receiver)
        {
            var sent = request as SnmpMessage;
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
                        if (request.Version == VersionCode.V3)
                        {
                            var answer = (SnmpMessage)MessageFactory.ParseMessage(buffer, count, user => sent.Header.Privacy);
                            if (Answers(sent, answer, receiver))
                            {
                                return answer;
                            }

                            continue;
                        }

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

        /// <summary>
        /// Whether an SNMPv3 message answers the request: the same message id, and a response at the request's
        /// security level (another is dropped, RFC 3412 7.2) or the report that answers a discovery.
        /// </summary>
        private static bool Answers(SnmpMessage request, SnmpMessage answer, IPEndPoint receiver)
        {
            if (answer.MessageId != request.MessageId)
            {
                return false;
            }

            if (answer.SecurityError != null)
            {
                throw new SnmpException(string.Format("The answer of {0} fails the SNMPv3 security checks: {1}", receiver, UsmStats.Name(answer.SecurityError)));
            }

            var type = answer.Pdu().TypeCode;
            if (type == SnmpType.ReportPdu && request.EngineId.GetRaw().Length > 0)
            {
                var counter = answer.Pdu().Variables.FirstOrDefault();
                throw new SnmpException(string.Format("{0} reports {1}", receiver, counter == null ? "an unnamed failure" : UsmStats.Name(counter.Id)));
            }

            var security = Levels.Authentication | Levels.Privacy;
            return type == SnmpType.ReportPdu || (type == SnmpType.ResponsePdu && (answer.Levels & security) == (request.Levels & security));
        }
    }
}
