namespace DMSComms
{
    /// <summary>
    /// Graphic table row states with their NTCIP 1203 dmsGraphicStatus values.
    /// </summary>
    public enum DmsGraphicStatus
    {
        notUsed = 1,
        modifying = 2,
        calculatingID = 3,
        inUse = 5,
        permanent = 6,
        modifyReq = 7,
        readyForUseReq = 8,
        notUsedReq = 9
    }
}
