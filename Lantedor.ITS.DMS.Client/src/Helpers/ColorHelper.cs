/*
 * Converts DMS colors, given as the DMSColor enum or as its integer value, into WPF media colors
 * by way of a System.Drawing color.
 */
using DMSComms.Graphics;
using System.Windows.Media;

namespace Lantedor.ITS.DMS.Client.Helpers
{
    public static class ColorHelper
    {
        public static Color GetMediaColorFromDmsColor(DMSColor color)
        {
            return GetMediaColorFromDrawingColor(DMSColorUtils.GetMediaColorFromDMSInt((int)color));
        }

        public static Color GetMediaColorFromDmsInt(int color)
        {
            return GetMediaColorFromDrawingColor(DMSColorUtils.GetMediaColorFromDMSInt(color));
        }

        private static Color GetMediaColorFromDrawingColor(System.Drawing.Color color)
        {
            // Only red, green and blue are copied; FromRgb makes the result fully opaque.
            return Color.FromRgb(color.R, color.G, color.B);
        }
    }
}
