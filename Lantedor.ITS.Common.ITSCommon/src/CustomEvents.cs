namespace Lantedor.ITS.Common.ITSCommon
{
    /// <summary>
    /// The DMS custom events; each value is the platform's custom event id, which senders and
    /// receivers compare as a number (734001005 the tag trigger, 734001030 the simple text).
    /// </summary>
    public enum CustomEvents
    {
        DMSStatusChanged = 734001001,
        DMSConfigurationChanged = 734001002,
        DMSCommandFailed = 734001003,
        DMSUpdateSignLibrary = 734001004,
        DMSTagTrigger = 734001005,
        DMSMessageDiscrepancy = 734001006,
        DMSSimpleText = 734001030
    }
}
