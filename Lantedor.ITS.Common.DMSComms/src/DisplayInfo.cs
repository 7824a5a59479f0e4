using DMSComms.Graphics;

namespace DMSComms
{
    /// <summary>
    /// What the controller reports about its face: technology, sizes, colours and beacons.
    /// </summary>
    public class DisplayInfo
    {
        public SignType SignType { get; set; }
        public int SignHeightPixels { get; set; }
        public int SignWidthPixels { get; set; }
        public int CharHeightPixels { get; set; }
        public int CharWidthPixels { get; set; }
        public DmsGraphicType ColorScheme { get; set; }
        public DMSColor DefaultForegroundColor { get; set; }
        public bool HasBeacons { get; set; }
    }
}
