using System.Collections.Generic;
using System.Drawing;
using System.Linq;

namespace DMSComms.Graphics
{
    /// <summary>
    /// The pages of a rendered message. Pages left over from an earlier, longer message stay in
    /// the list marked unused.
    /// </summary>
    public class GraphicMsg
    {
        public List<GraphicPage> Pages { get; } = new List<GraphicPage>();
        public bool BeaconsEnabled { get; set; }
        public bool BeaconsSupported { get; set; }
        public int GridSizePixels { get; set; }
        public Color BeaconRGBColor { get; set; } = Color.Yellow;
        public float DesiredAspectRation { get; set; } = 1.6f;

        /// <summary>
        /// One picture per used page, in page order, with the beacons lit when the sign has them
        /// and the message turns them on.
        /// </summary>
        public List<PageImage> CreatePageImages()
        {
            var beaconState = BeaconsSupported && BeaconsEnabled ? BeaconDrawState.Pass1 : BeaconDrawState.Never;
            return Pages.Where(x => x.Used).Select(x => x.CreatePageImage(beaconState, false, GridSizePixels)).ToList();
        }
    }
}
