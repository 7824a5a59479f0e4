namespace DMSComms
{
    /// <summary>
    /// Font table row states. The lower-case members carry their NTCIP 1203 fontStatus values and
    /// are exchanged with the sign; the others, numbered from 100, are kept by the suite for fonts
    /// held off the sign and are never sent to it.
    /// </summary>
    public enum FontStatus
    {
        notUsed = 1,
        modifying = 2,
        calculatingID = 3,
        readyForUse = 4,
        inUse = 5,
        permanent = 6,
        modifyReq = 7,
        readyForUseReq = 8,
        notUsedReq = 9,
        unmanagedReq = 10,
        unmanaged = 11,

        NotDefined = 100,
        Stored = 101,
        NotPresent = 102,
        Deleted = 103,
        Offline = 104,
        FSRanged = 105
    }
}
