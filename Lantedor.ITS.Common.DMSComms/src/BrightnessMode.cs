namespace DMSComms
{
    /// <summary>
    /// Illumination control modes with their NTCIP 1203 dmsIllumControl values; the driver sends
    /// them to the sign as numbers.
    /// </summary>
    public enum BrightnessMode
    {
        other = 1,
        photocell = 2,
        timer = 3,
        manual = 4,
        manualDirect = 5,
        manualIndexed = 6
    }
}
