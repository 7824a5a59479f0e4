using DMSComms.Contracts;

namespace DMSComms.Helpers
{
    public static class FontHelper
    {
        /// <summary>
        /// A negative index, meaning no [fo] tag so far, gives the provider's default font.
        /// </summary>
        public static Font GetFont(IFontProvider fontProvider, int fontIndex)
        {
            return fontIndex < 0 ? fontProvider.GetDefaultFont() : fontProvider.GetFontAtIndex(fontIndex);
        }

        /// <summary>
        /// A glyph can be drawn when it has a width and enough bitmap bytes for that width times
        /// the font height.
        /// </summary>
        public static bool IsValidFontCharacter(Font font, FontChar fontChar)
        {
            if (font?.Info == null || fontChar == null || fontChar.Width <= 0)
            {
                return false;
            }

            var bitsNeeded = fontChar.Width * font.Info.FontHeight;
            return fontChar.GetBitmapBytes().Length * 8 >= bitsNeeded;
        }
    }
}
