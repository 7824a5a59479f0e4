// Replacement for Lextm.SharpSnmpLib (not served here): SNMP messages. Versions 1 and 2c carry a community;
// version 3 carries a header and the user-based security parameters, and its scoped PDU is authenticated and
// encrypted as the user's providers say (see V3Header).
using System;
using System.Collections.Generic;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    public interface ISnmpMessage
    {
        VersionCode Version { get; }

        SnmpPdu Pdu();

        byte[] ToBytes();
    }

    /// <summary>
    /// A message: SEQUENCE { version, community, PDU } for SNMPv1 and v2c; SEQUENCE { version, header, security
    /// parameters, scoped PDU, plain or encrypted } for SNMPv3.
    /// </summary>
    public abstract class SnmpMessage : ISnmpMessage
    {
        private readonly SnmpPdu _pdu;
        private readonly V3Header _header;
        private readonly byte[] _bytes;

        protected SnmpMessage(VersionCode version, OctetString community, SnmpPdu pdu)
        {
            if (version == VersionCode.V3)
            {
                throw new ArgumentException("An SNMPv3 message takes a user, not a community", nameof(version));
            }

            Version = version;
            Community = community ?? throw new ArgumentNullException(nameof(community));
            _pdu = pdu;
        }

        /// <summary>
        /// An SNMPv3 message: the bytes it was read from, or null to encode, encrypt and authenticate it here.
        /// </summary>
        internal SnmpMessage(V3Header header, SnmpPdu pdu, byte[] bytes)
        {
            Version = VersionCode.V3;
            _header = header;
            _pdu = pdu;
            _bytes = bytes ?? header.Encode(pdu);
        }

        public VersionCode Version { get; }

        /// <summary>
        /// SNMPv1 and v2c only; null in SNMPv3.
        /// </summary>
        public OctetString Community { get; }

        public int RequestId
        {
            get { return _pdu.RequestId.ToInt32(); }
        }

        public IList<Variable> Variables
        {
            get { return _pdu.Variables; }
        }

        /// <summary>
        /// SNMPv3: msgID, which pairs an answer with its request; 0 in SNMPv1 and v2c.
        /// </summary>
        public int MessageId
        {
            get { return _header == null ? 0 : _header.MessageId; }
        }

        /// <summary>
        /// SNMPv3: whether the message is authenticated, encrypted and reportable.
        /// </summary>
        public Levels Levels
        {
            get { return _header == null ? Levels.None : _header.Levels; }
        }

        /// <summary>
        /// SNMPv3: the authoritative engine (the agent's), empty in an engine discovery; null in SNMPv1 and v2c.
        /// </summary>
        public OctetString EngineId
        {
            get { return _header?.EngineId; }
        }

        /// <summary>
        /// SNMPv3: the authoritative engine's boots, as the sender knows them.
        /// </summary>
        public int EngineBoots
        {
            get { return _header == null ? 0 : _header.EngineBoots; }
        }

        /// <summary>
        /// SNMPv3: the authoritative engine's time in seconds, as the sender knows it.
        /// </summary>
        public int EngineTime
        {
            get { return _header == null ? 0 : _header.EngineTime; }
        }

        /// <summary>
        /// SNMPv3: the usmStats counter of the security check that a received message failed; null when it passed.
        /// </summary>
        public ObjectIdentifier SecurityError
        {
            get { return _header?.SecurityError; }
        }

        internal V3Header Header
        {
            get { return _header; }
        }

        public SnmpPdu Pdu()
        {
            return _pdu;
        }

        public byte[] ToBytes()
        {
            return _bytes ?? Ber.Encode(SnmpType.Sequence, new Integer32((int)Version).ToBytes(), Community.ToBytes(), _pdu.ToBytes());
        }
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.GetRequestPdu, requestId, ErrorCode.NoError, 0, variables))
        {
        }

        /// <summary>
        /// SNMPv3 request of the user to the engine that answered a discovery with <paramref name="report"/>.
        /// </summary>
        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables,
            IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(V3Header.ForRequest(version, messageId, userName, contextName, privacy, maxMessageSize, report),
                new SnmpPdu(SnmpType.GetRequestPdu, requestId, ErrorCode.NoError, 0, variables), null)
        {
        }

        internal GetRequestMessage(VersionCode version, OctetString community, SnmpPdu pdu) : base(version, community, pdu)
        {
        }

        internal GetRequestMessage(V3Header header, SnmpPdu pdu, byte[] bytes) : base(header, pdu, bytes)
        {
        }
    }

    public sealed class SetRequestMessage : SnmpMessage
    {
        public SetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.SetRequestPdu, requestId, ErrorCode.NoError, 0, variables))
        {
        }

        /// <summary>
        /// SNMPv3 request of the user to the engine that answered a discovery with <paramref name="report"/>.
        /// </summary>
        public SetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables,
            IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(V3Header.ForRequest(version, messageId, userName, contextName, privacy, maxMessageSize, report),
                new SnmpPdu(SnmpType.SetRequestPdu, requestId, ErrorCode.NoError, 0, variables), null)
        {
        }

        internal SetRequestMessage(VersionCode version, OctetString community, SnmpPdu pdu) : base(version, community, pdu)
        {
        }

        internal SetRequestMessage(V3Header header, SnmpPdu pdu, byte[] bytes) : base(header, pdu, bytes)
        {
        }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        public ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode error, int index, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.ResponsePdu, requestId, error, index, variables))
        {
        }

        /// <summary>
        /// SNMPv3 response of the authoritative engine to a request, at the request's security level.
        /// </summary>
        public ResponseMessage(SnmpMessage request, OctetString engineId, int engineBoots, int engineTime, ErrorCode error, int index, IList<Variable> variables)
            : base(V3Header.ForAnswer(request, request.Levels & ~Levels.Reportable, engineId, engineBoots, engineTime),
                new SnmpPdu(SnmpType.ResponsePdu, request.RequestId, error, index, variables), null)
        {
        }

        internal ResponseMessage(VersionCode version, OctetString community, SnmpPdu pdu) : base(version, community, pdu)
        {
        }

        internal ResponseMessage(V3Header header, SnmpPdu pdu, byte[] bytes) : base(header, pdu, bytes)
        {
        }

        public ErrorCode ErrorStatus
        {
            get { return (ErrorCode)Pdu().ErrorStatus.ToInt32(); }
        }
    }

    /// <summary>
    /// SNMPv3 report (RFC 3412 7.1, RFC 3414 3.2): the usmStats counter of the check that a request failed, and its
    /// count. It is sent unauthenticated, but for usmStatsNotInTimeWindows, which is authenticated as it carries the
    /// engine's boots and time; a discovery is answered with usmStatsUnknownEngineIDs.
    /// </summary>
    public sealed class ReportMessage : SnmpMessage
    {
        public ReportMessage(SnmpMessage request, OctetString engineId, int engineBoots, int engineTime, Variable counter)
            : base(V3Header.ForAnswer(request, counter.Id.ToString() == UsmStats.NotInTimeWindows.ToString() ? request.Levels & Levels.Authentication : Levels.None,
                    engineId, engineBoots, engineTime),
                new SnmpPdu(SnmpType.ReportPdu, request.Pdu() == null ? 0 : request.RequestId, ErrorCode.NoError, 0, new[] { counter }), null)
        {
        }

        internal ReportMessage(V3Header header, SnmpPdu pdu, byte[] bytes) : base(header, pdu, bytes)
        {
        }
    }

    /// <summary>
    /// A received SNMPv3 message that failed a check of the user-based security model (see SecurityError); its PDU is
    /// null unless it came plain.
    /// </summary>
    public sealed class MalformedMessage : SnmpMessage
    {
        internal MalformedMessage(V3Header header, SnmpPdu pdu, byte[] bytes) : base(header, pdu, bytes)
        {
        }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// Parses one received SNMPv1 or v2c datagram.
        /// </summary>
        public static ISnmpMessage ParseMessage(byte[] buffer, int count)
        {
            return ParseMessage(buffer, count, null);
        }

        /// <summary>
        /// Parses one received datagram; an SNMPv3 one with the providers that <paramref name="users"/> gives for its user
        /// name (null for an unknown user).
        /// </summary>
        public static ISnmpMessage ParseMessage(byte[] buffer, int count, Func<OctetString, IPrivacyProvider> users)
        {
            var datagram = new BerReader(buffer, 0, count);
            var message = datagram.ReadConstructed(SnmpType.Sequence);
            var version = (VersionCode)message.ReadData<Integer32>().ToInt32();
            if (version == VersionCode.V3)
            {
                if (users == null)
                {
                    throw new SnmpException("An SNMPv3 message cannot be read without its users");
                }

                var bytes = new byte[datagram.Position];
                Buffer.BlockCopy(buffer, 0, bytes, 0, bytes.Length);
                return V3Header.Parse(bytes, users);
            }

            if (version != VersionCode.V1 && version != VersionCode.V2)
            {
                throw new SnmpException("Unknown SNMP version " + (int)version);
            }

            var community = message.ReadData<OctetString>();
            var pdu = SnmpPdu.Read(message);
            switch (pdu.TypeCode)
            {
                case SnmpType.GetRequestPdu:
                    return new GetRequestMessage(version, community, pdu);
                case SnmpType.SetRequestPdu:
                    return new SetRequestMessage(version, community, pdu);
                default:
                    return new ResponseMessage(version, community, pdu);
            }
        }

        /// <summary>
        /// An SNMPv3 message of the PDU's type; to send when <paramref name="bytes"/> is null.
        /// </summary>
        internal static SnmpMessage Create(V3Header header, SnmpPdu pdu, byte[] bytes)
        {
            if (header.SecurityError != null)
            {
                return new MalformedMessage(header, pdu, bytes);
            }

            switch (pdu.TypeCode)
            {
                case SnmpType.GetRequestPdu:
                    return new GetRequestMessage(header, pdu, bytes);
                case SnmpType.SetRequestPdu:
                    return new SetRequestMessage(header, pdu, bytes);
                case SnmpType.ReportPdu:
                    return new ReportMessage(header, pdu, bytes);
                default:
                    return new ResponseMessage(header, pdu, bytes);
            }
        }
    }
}
