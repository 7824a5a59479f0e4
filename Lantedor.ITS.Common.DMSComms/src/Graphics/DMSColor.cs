namespace DMSComms.Graphics
{
    /// <summary>
    /// A pixel colour. Values 0 to 9 are the NTCIP 1203 classic colours (black 0, red 1, yellow 2,
    /// green 3, cyan 4, blue 5, magenta 6, white 7, orange 8, amber 9); a 24-bit colour is
    /// 0x1000000 plus its 0xRRGGBB value, so it never collides with a classic one. Pixmaps hold
    /// these values as ints.
    /// </summary>
    public enum DMSColor
    {
        Black = 0,
        Yellow = 2,
        Green = 3,
        Magenta = 6,
        Amber = 9,
        Color24Black = 0x1000000,
        Color24White = 0x1FFFFFF
    }
}
