using System.Collections.Generic;
using System.Linq;

namespace DMSComms.Contracts
{
    /// <summary>
    /// Serves fonts from a fixed list; an index that no font in the list has gives the default
    /// font.
    /// </summary>
    public class DefaultFontProvider : IFontProvider
    {
        private readonly Font _defaultFont;
        private readonly List<Font> _fonts;

        public DefaultFontProvider(Font defaultFont, IEnumerable<Font> fonts)
        {
            _defaultFont = defaultFont;
            _fonts = fonts.ToList();
        }

        public Font GetDefaultFont()
        {
            return _defaultFont;
        }

        public Font GetFontAtIndex(int fontIndex)
        {
            return _fonts.FirstOrDefault(x => x?.Info != null && x.Info.FontIndex == fontIndex) ?? _defaultFont;
        }
    }
}
