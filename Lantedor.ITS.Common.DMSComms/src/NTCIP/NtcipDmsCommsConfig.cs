/*
 * Adds SNMP settings to DmsCommsConfig: community, version and UseMsgIndex, defaulting to
 * "public", 1 and 1.
 */
namespace DMSComms.NTCIP
{
    public class NtcipDmsCommsConfig : DmsCommsConfig
    {
        public string Community { get; set; } = "public";
        public int SnmpVersion { get; set; } = 1;
        public int UseMsgIndex { get; set; } = 1;
    }
}
