// Replacement for Lextm.SharpSnmpLib (not served here; see README "Stand-ins"): the type codes, versions, error
// codes and SNMPv3 security levels as NtcipDmsComms and stubs/NtcipSign use them. Own code, written from its callers.
using System;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// BER tags of the SNMP data and PDU types this codec reads and writes.
    /// </summary>
    public enum SnmpType : byte
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06,
        Sequence = 0x30,
        Counter32 = 0x41,
        NoSuchObject = 0x80,
        NoSuchInstance = 0x81,
        EndOfMibView = 0x82,
        GetRequestPdu = 0xA0,
        ResponsePdu = 0xA2,
        SetRequestPdu = 0xA3,
        ReportPdu = 0xA8
    }

    /// <summary>
    /// msgFlags of an SNMPv3 message (RFC 3412): authenticated, encrypted (only with authentication), and whether
    /// a failure is to be answered with a report.
    /// </summary>
    [Flags]
    public enum Levels : byte
    {
        None = 0,
        Authentication = 1,
        Privacy = 2,
        Reportable = 4
    }

    /// <summary>
    /// The version field of a message: 0 for SNMPv1, 1 for SNMPv2c, 3 for SNMPv3.
    /// </summary>
    public enum VersionCode
    {
        V1 = 0,
        V2 = 1,
        V3 = 3
    }

    /// <summary>
    /// Error status of a response PDU (RFC 1157 and RFC 3416).
    /// </summary>
    public enum ErrorCode
    {
        NoError = 0,
        TooBig = 1,
        NoSuchName = 2,
        BadValue = 3,
        ReadOnly = 4,
        GenError = 5,
        NoAccess = 6,
        WrongType = 7,
        WrongLength = 8,
        WrongEncoding = 9,
        WrongValue = 10,
        NoCreation = 11,
        InconsistentValue = 12,
        ResourceUnavailable = 13,
        CommitFailed = 14,
        UndoFailed = 15,
        AuthorizationError = 16,
        NotWritable = 17,
        InconsistentName = 18
    }
}
