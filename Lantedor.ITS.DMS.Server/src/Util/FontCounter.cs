using DMSComms;

namespace Lantedor.ITS.DMS.Server.Util
{
    /// <summary>
    /// Counts the signs that have a font; the first sign is counted when the counter is made.
    /// </summary>
    public class FontCounter
    {
        public FontCounter(FontEntry fontEntry)
        {
            FontEntry = fontEntry;
            Count = 1;
        }

        public FontEntry FontEntry { get; }

        public int Count { get; private set; }

        public void Increment()
        {
            Count++;
        }
    }
}
