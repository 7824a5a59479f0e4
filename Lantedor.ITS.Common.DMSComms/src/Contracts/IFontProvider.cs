namespace DMSComms.Contracts
{
    /// <summary>
    /// Hands out the fonts a message is measured and drawn with.
    /// </summary>
    public interface IFontProvider
    {
        Font GetDefaultFont();

        /// <summary>
        /// The font at a font table index; providers fall back to the default font.
        /// </summary>
        Font GetFontAtIndex(int fontIndex);
    }
}
