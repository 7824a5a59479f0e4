namespace Lantedor.ITS.Common.ITSCommon.GPS
{
    /// <summary>
    /// A unit's wifi link, as told by the "Gps wifi connected" and "Gps wifi disconnected" events.
    /// Unknown until the first of them arrives.
    /// </summary>
    public enum GpsWifiStatus
    {
        Unknown,
        Connected,
        Disconnected
    }
}
