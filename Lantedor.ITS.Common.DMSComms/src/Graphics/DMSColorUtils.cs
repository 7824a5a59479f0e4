using System.Drawing;

namespace DMSComms.Graphics
{
    /// <summary>
    /// Conversions between DMSColor values, RGB and what the sign is sent.
    /// </summary>
    public static class DMSColorUtils
    {
        private const int Color24Flag = 0x1000000;

        /// <summary>
        /// RGB of the classic colours, indexed by their NTCIP value: black, red, yellow, green,
        /// cyan, blue, magenta, white, orange, amber.
        /// </summary>
        private static readonly int[] ClassicRgb =
        {
            0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0xFFFFFF, 0xFFA500, 0xFFBF00
        };

        public static bool IsSimpleColor(int color)
        {
            return color >= 0 && color < ClassicRgb.Length;
        }

        public static DMSColor FromRGBColor(byte red, byte green, byte blue)
        {
            return (DMSColor)(Color24Flag | (red << 16) | (green << 8) | blue);
        }

        public static DMSColor FromSimpleColor(int color, DMSColor defaultColor)
        {
            return IsSimpleColor(color) ? (DMSColor)color : defaultColor;
        }

        /// <summary>
        /// A classic colour stays as it is; a 24-bit colour becomes the classic colour with exactly
        /// its RGB, or defaultColor when there is none.
        /// </summary>
        public static int ToSimpleColor(DMSColor color, int defaultColor)
        {
            if (IsSimpleColor((int)color))
            {
                return (int)color;
            }

            var index = System.Array.IndexOf(ClassicRgb, GetRgb(color));
            return index >= 0 ? index : defaultColor;
        }

        public static int GetRedChannel(DMSColor color)
        {
            return (GetRgb(color) >> 16) & 0xFF;
        }

        public static int GetGreenChannel(DMSColor color)
        {
            return (GetRgb(color) >> 8) & 0xFF;
        }

        public static int GetBlueChannel(DMSColor color)
        {
            return GetRgb(color) & 0xFF;
        }

        public static Color GetMediaColorFromDMSInt(int color)
        {
            var rgb = GetRgb((DMSColor)color);
            return Color.FromArgb(255, (rgb >> 16) & 0xFF, (rgb >> 8) & 0xFF, rgb & 0xFF);
        }

        /// <summary>
        /// Three bytes for the sign: red, green, blue for a 24-bit colour, or the classic value
        /// followed by two zero bytes.
        /// </summary>
        public static byte[] ToOctetString(DMSColor color)
        {
            if (IsSimpleColor((int)color))
            {
                return new[] { (byte)color, (byte)0, (byte)0 };
            }

            return new[] { (byte)GetRedChannel(color), (byte)GetGreenChannel(color), (byte)GetBlueChannel(color) };
        }

        /// <summary>
        /// A pixel as the sign stores it in a graphic bitmap, as space-separated hex: one byte for a
        /// classic colour ("02"), three for a 24-bit one ("FF 80 00").
        /// </summary>
        public static string ToNtcipString(DMSColor color)
        {
            if (IsSimpleColor((int)color))
            {
                return ((int)color).ToString("X2");
            }

            return $"{GetRedChannel(color):X2} {GetGreenChannel(color):X2} {GetBlueChannel(color):X2}";
        }

        private static int GetRgb(DMSColor color)
        {
            var value = (int)color;
            return IsSimpleColor(value) ? ClassicRgb[value] : value & 0xFFFFFF;
        }
    }
}
