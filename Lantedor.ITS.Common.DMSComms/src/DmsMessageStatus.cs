namespace DMSComms
{
    /// <summary>
    /// Message table row states with their NTCIP 1203 dmsMessageStatus values. Validated is the
    /// validate request (validateReq) that the driver writes to have a row checked.
    /// </summary>
    public enum DmsMessageStatus
    {
        Modifying = 2,
        Valid = 4,
        Validated = 7
    }
}
