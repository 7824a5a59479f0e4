// Replacement for Lextm.SharpSnmpLib (not served here): the SNMP PDU (GetRequest, SetRequest, Response, Report).
using System.Collections.Generic;
using System.Linq;

namespace Lextm.SharpSnmpLib.Messaging
{
    /// <summary>
    /// A PDU: its type, request id, error status and index, and the variable bindings. SNMPv1 and v2c
    /// messages carry it after the community, an SNMPv3 scoped PDU after the context.
    /// </summary>
    public sealed class SnmpPdu
    {
        public SnmpPdu(SnmpType typeCode, int requestId, ErrorCode errorStatus, int errorIndex, IList<Variable> variables)
        {
            TypeCode = typeCode;
            RequestId = new Integer32(requestId);
            ErrorStatus = new Integer32((int)errorStatus);
            ErrorIndex = new Integer32(errorIndex);
            Variables = variables.ToList();
        }

        public SnmpType TypeCode { get; }

        public Integer32 RequestId { get; }

        public Integer32 ErrorStatus { get; }

        /// <summary>
        /// 1-based position of the binding the error is about; 0 when there is none.
        /// </summary>
        public Integer32 ErrorIndex { get; }

        public IList<Variable> Variables { get; }

        internal byte[] ToBytes()
        {
            var bindings = Ber.Encode(SnmpType.Sequence, Variables.Select(variable => variable.ToBytes()).ToArray());
            return Ber.Encode(TypeCode, RequestId.ToBytes(), ErrorStatus.ToBytes(), ErrorIndex.ToBytes(), bindings);
        }

        internal static SnmpPdu Read(BerReader reader)
        {
            SnmpType typeCode;
            var content = reader.Read(out typeCode);
            if (typeCode != SnmpType.GetRequestPdu && typeCode != SnmpType.SetRequestPdu && typeCode != SnmpType.ResponsePdu && typeCode != SnmpType.ReportPdu)
            {
                throw new SnmpException(string.Format("Unsupported PDU type 0x{0:X2}", (byte)typeCode));
            }

            var pdu = new BerReader(content, 0, content.Length);
            var requestId = pdu.ReadData<Integer32>().ToInt32();
            var errorStatus = (ErrorCode)pdu.ReadData<Integer32>().ToInt32();
            var errorIndex = pdu.ReadData<Integer32>().ToInt32();
            var bindings = pdu.ReadConstructed(SnmpType.Sequence);
            var variables = new List<Variable>();
            while (!bindings.AtEnd)
            {
                variables.Add(Variable.Read(bindings));
            }

            return new SnmpPdu(typeCode, requestId, errorStatus, errorIndex, variables);
        }
    }
}
