/*
 * Declares the enums shared by the sign code: control modes, SNMP security and version options,
 * sign models, record edit states, communication and hardware health, compass directions and
 * operating modes.
 */
namespace Lantedor.ITS.DMS.Common.Dms 
{
    using System.ComponentModel;

    public enum ControlMode
    {
        Direct,
        External,
        ExternalRest
    }

    public enum DMSCommAuthProtocol
    {
        None,
        MD5,
        SHA,
        SHA256,
    }

    public enum DMSCommPrivProtocol
    {
        None,
        DES,
        AES,
        AES192,
        AES256,
    }

    public enum DmsModel
    {
        Ntcip,
        Michat,
        DakDf2052,
        Unspecified,
        Desktop,
        Mechanical,
        ColorCodeProjector,
        ColorCodeSmart
    }

    /// <summary>
    /// Marks the pending edit state of a record.
    /// </summary>
    public enum InfoStatus
    {
        ToAdd,
        ToDelete,
        NoDelete,
        Saved,
        ToUpdate,
    }

    public enum DMSCommStatus
    {
        /// <summary>
        /// Unknown is first in both health enums, so each defaults to Unknown at the value 0.
        /// </summary>
        Unknown,
        OK,
        Failed,
        Intermittent
    }

    public enum DMSHardwareStatus
    {
        Unknown,
        OK,
        Failed,
        Warning
    }

    /// <summary>
    /// Display text comes from each Description attribute rather than the member name; for example,
    /// InnerLoop shows as "Inner Loop" and NorthEast as "Northeast".
    /// </summary>
    public enum DMSDirection
    {
        [Description("None")]
        None,
        [Description("North")]
        North,
        [Description("South")]
        South,
        [Description("East")]
        East,
        [Description("West")]
        West,
        [Description("Northeast")]
        NorthEast,
        [Description("Northwest")]
        NortWest,
        [Description("Southeast")]
        SouthEast,
        [Description("Southwest")]
        SouthWest,
        [Description("Inner Loop")]
        InnerLoop,
        [Description("Outer Loop")]
        OuterLoop
    }

    /// <summary>
    /// Values are given explicitly, so reordering the members does not change the numbers stored or
    /// sent for them.
    /// </summary>
    public enum DMSMode
    {
        Offline = 0,
        Online = 1,
        Maintenance = 2,
        Passive = 3,
    }

    /// <summary>
    /// Numbering starts at 1, so default(DmsCommSnmpVersion), which is 0, matches no member.
    /// </summary>
    public enum DmsCommSnmpVersion
    {
        V1 = 1,
        V2 = 2,
        V3 = 3
    }
}
