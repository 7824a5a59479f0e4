/*
 * Creates a blank, all-black page image whose size and style come from a sign's configuration, for
 * use as an empty starting page.
 */
using DMSComms.Graphics;
using System.Windows.Media;
using Lantedor.ITS.DMS.Common.Dms;
using Point = System.Windows.Point;
using GIFColor = System.Drawing.Color;

namespace Lantedor.ITS.DMS.Client.Helpers
{
    public static class PageImageHelper
    {
        public static PageImage CreateEmptyPage(DMSConfiguration dmsConfiguration)
        {
            // Signs with beacons start at the Pass1 beacon draw state; signs without them use
            // Never.
            var beaconState = dmsConfiguration.HasBeacons ? BeaconDrawState.Pass1 : BeaconDrawState.Never;
            // GraphicPage takes height before width, so a sign 48 pixels high and 144 wide passes
            // 48 then 144.
            var graphic = new GraphicPage(dmsConfiguration.HeightPixels, dmsConfiguration.WidthPixels, DMSColor.Black)
            {
                PageOnTime = dmsConfiguration.PageOnTime,
                PageOffTime = dmsConfiguration.PageOffTime,
                BeaconRGBColor = dmsConfiguration.BeaconColor,
                DesiredAspectRatio = dmsConfiguration.AspectRatio,
                FrameColor = dmsConfiguration.FrameColor,
                PixelType = dmsConfiguration.PixelShape,
                Used = true,
                BackgroundColor = DMSColor.Black,
            }.CreatePageImage(beaconState, false, dmsConfiguration.GridSizePixels);
            return graphic;
        }
    }
}
