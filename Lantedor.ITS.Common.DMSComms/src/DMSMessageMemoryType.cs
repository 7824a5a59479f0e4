namespace DMSComms
{
    /// <summary>
    /// Message memory types used in an activation code, with their NTCIP 1203 values.
    /// </summary>
    public enum DMSMessageMemoryType
    {
        Changeable = 3,
        Volatile = 4,
        Blank = 7
    }
}
