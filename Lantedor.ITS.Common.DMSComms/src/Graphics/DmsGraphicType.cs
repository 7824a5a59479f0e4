namespace DMSComms.Graphics
{
    /// <summary>
    /// Colour schemes of signs and graphics with their NTCIP 1203 dmsColorScheme and
    /// dmsGraphicType values; notUsed (0) means no scheme given.
    /// </summary>
    public enum DmsGraphicType
    {
        notUsed = 0,
        monochome1bit = 1,
        monochrom8bit = 2,
        colorClassic = 3,
        color24bit = 4
    }
}
