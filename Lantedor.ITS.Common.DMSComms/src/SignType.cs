namespace DMSComms
{
    /// <summary>
    /// Sign technologies with their NTCIP 1203 dmsSignType values (vmsChar, vmsLine, vmsFull).
    /// </summary>
    public enum SignType
    {
        Other = 1,
        CharMatrix = 4,
        LineMatrix = 5,
        FullMatrix = 6
    }
}
