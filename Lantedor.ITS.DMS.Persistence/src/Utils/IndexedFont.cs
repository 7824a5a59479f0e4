/*
 * Pairs a Font with an int index; the constructor sets both, and neither changes afterwards.
 */
using DMSComms;
using System;

namespace Lantedor.ITS.DMS.Persistence.Utils
{
    public class IndexedFont
    {
        public Font Font { get; }
        public int Index { get; }

        public IndexedFont(Font font, int index)
        {
            Font = font;
            Index = index;
        }
    }
}
