namespace DMSComms
{
    /// <summary>
    /// The illumination mode of a sign and its current brightness level.
    /// </summary>
    public class BrightnessStatus
    {
        public BrightnessMode Mode { get; set; }
        public int Level { get; set; }
    }
}
