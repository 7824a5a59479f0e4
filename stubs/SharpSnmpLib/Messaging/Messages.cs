// Replacement for Lextm.SharpSnmpLib (not served here): SNMP messages. Versions 1 and 2c (community based)
// are encoded and parsed here; the SNMPv3 constructors exist and throw NotSupportedException until [SNMPV3].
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
    /// A message: SEQUENCE { version, community, PDU } for SNMPv1 and v2c. An SNMPv3 message will keep the
    /// PDU and put its header and security parameters where the community stands.
    /// </summary>
    public abstract class SnmpMessage : ISnmpMessage
    {
        private readonly SnmpPdu _pdu;

        protected SnmpMessage(VersionCode version, OctetString community, SnmpPdu pdu)
        {
            if (version == VersionCode.V3)
            {
                throw SnmpException.V3NotSupported();
            }

            Version = version;
            Community = community ?? throw new ArgumentNullException(nameof(community));
            _pdu = pdu;
        }

        public VersionCode Version { get; }

        public OctetString Community { get; }

        public int RequestId
        {
            get { return _pdu.RequestId.ToInt32(); }
        }

        public IList<Variable> Variables
        {
            get { return _pdu.Variables; }
        }

        public SnmpPdu Pdu()
        {
            return _pdu;
        }

        public byte[] ToBytes()
        {
            return Ber.Encode(SnmpType.Sequence, new Integer32((int)Version).ToBytes(), Community.ToBytes(), _pdu.ToBytes());
        }
    }

    public sealed class GetRequestMessage : SnmpMessage
    {
        public GetRequestMessage(int requestId, VersionCode version, OctetString community, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.GetRequestPdu, requestId, ErrorCode.NoError, 0, variables))
        {
        }

        /// <summary>
        /// SNMPv3 request ([SNMPV3]); not supported yet.
        /// </summary>
        public GetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables,
            IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(VersionCode.V3, null, null)
        {
        }

        internal GetRequestMessage(VersionCode version, OctetString community, SnmpPdu pdu) : base(version, community, pdu)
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
        /// SNMPv3 request ([SNMPV3]); not supported yet.
        /// </summary>
        public SetRequestMessage(VersionCode version, int messageId, int requestId, OctetString userName, OctetString contextName, IList<Variable> variables,
            IPrivacyProvider privacy, int maxMessageSize, ISnmpMessage report)
            : base(VersionCode.V3, null, null)
        {
        }

        internal SetRequestMessage(VersionCode version, OctetString community, SnmpPdu pdu) : base(version, community, pdu)
        {
        }
    }

    public sealed class ResponseMessage : SnmpMessage
    {
        public ResponseMessage(int requestId, VersionCode version, OctetString community, ErrorCode error, int index, IList<Variable> variables)
            : base(version, community, new SnmpPdu(SnmpType.ResponsePdu, requestId, error, index, variables))
        {
        }

        internal ResponseMessage(VersionCode version, OctetString community, SnmpPdu pdu) : base(version, community, pdu)
        {
        }

        public ErrorCode ErrorStatus
        {
            get { return (ErrorCode)Pdu().ErrorStatus.ToInt32(); }
        }
    }

    public static class MessageFactory
    {
        /// <summary>
        /// Parses one received datagram.
        /// </summary>
        public static ISnmpMessage ParseMessage(byte[] buffer, int count)
        {
            var message = new BerReader(buffer, 0, count).ReadConstructed(SnmpType.Sequence);
            var version = (VersionCode)message.ReadData<Integer32>().ToInt32();
            if (version == VersionCode.V3)
            {
                throw SnmpException.V3NotSupported();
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
    }
}
