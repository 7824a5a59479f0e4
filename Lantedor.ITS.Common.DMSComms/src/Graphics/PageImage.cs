using System.Drawing;

namespace DMSComms.Graphics
{
    /// <summary>
    /// The picture of one page and how long it shows, in tenths of a second.
    /// </summary>
    public class PageImage
    {
        public Bitmap Image { get; set; }
        public int PageOnTime { get; set; }
        public int PageOffTime { get; set; }
    }
}
