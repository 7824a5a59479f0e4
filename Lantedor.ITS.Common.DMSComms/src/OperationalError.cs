namespace DMSComms
{
    /// <summary>
    /// Result of a message activation as the sign reports it in dmsActivateMsgError (NTCIP 1203).
    /// </summary>
    public enum OperationalError
    {
        NoError = 2
    }
}
