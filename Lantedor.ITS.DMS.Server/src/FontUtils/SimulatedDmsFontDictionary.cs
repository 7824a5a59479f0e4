/*
 * Font dictionary used in simulation, held only in memory, with the font manager's list standing
 * in for the sign. The constructor and PopulateFonts copy every font manager font into the
 * dictionary under sequential indexes. Add and Remove change only the in-memory dictionary.
 * LoadFontFromSign copies the font manager font at position index minus one. The
 * InitLoadFontsFromSign flag empties the dictionary on the next load, as in the persistent
 * version.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.ITS.DMS.Common.Extensions;
using Lantedor.ITS.DMS.Server.Contracts;
using DMSComms;

namespace Lantedor.ITS.DMS.Server.FontUtils
{
    /// <summary>
    /// Font dictionary used in simulation...
    /// Index 0 is reserved; the font manager's fonts are indexed from 1
    /// </summary>
    public sealed class SimulatedDmsFontDictionary : IDmsFontDictionary
    {
        private readonly IFontManager _fontManager;
        private readonly Dictionary<int, Font> _fonts = new Dictionary<int, Font>();
        private bool _disposedValue;
        private bool _initLoadFontsFromSign;

        public SimulatedDmsFontDictionary(IFontManager fontManager)
        {
            _fontManager = fontManager;

            PopulateFonts();
        }

        public void Dispose()
        {
            _fonts.Clear();
        }

        #region IDmsFontDictionary Members

        public void AddFont(Font font, int index)
        {
            if(font == null)
                throw new ArgumentNullException("font");

            // Any existing entry blocks the add, whatever its status.
            if (_fonts.ContainsKey(index)) //only adding..dont support replacing
                throw new ArgumentException(string.Format("Font already exists at index {0}", index));

            _fonts.Add(index, font);
        }

        public Font GetFont(int index)
        {
            if (!_fonts.TryGetValue(index, out var font))
                throw new KeyNotFoundException("index");

            return font;
        }

        public IEnumerable<FontEntry> GetFontEntries(bool getFromSign = false)
        {
            if (!getFromSign)
            {
                var list = _fonts.Select(x => x.Value.Info).ToList();
                return list;
            }

            //ignore locally saved fonts; get from font manager
            var index = 1;
            // The captured counter numbers entries in list order, and ToList runs the lambda once.
            // Three fonts give entries indexed 1, 2 and 3.
            var fontsList = _fontManager.GetFontList().ToList().Select(x => x.Copy(index++).Info).ToList();
            return fontsList;
        }

        public IEnumerable<Font> GetFonts()
        {
            return _fonts.Values.ToList();
        }

        public void InitLoadFontsFromSign()
        {
            _initLoadFontsFromSign = true; //clear existing fonts on refresh
        }

        public void LoadFontFromSign(int index)
        {
            var list = _fontManager.GetFontList();
            // With four fonts, index 5 throws ArgumentException and index 4 loads the fourth font.
            // Index 0 or below passes this check, and ElementAt then throws
            // ArgumentOutOfRangeException.
            if (list.Count() < index)
                throw new ArgumentException(string.Format("Font does not exist at index {0}", index));

            if(_initLoadFontsFromSign)
            {
                _fonts.Clear();
                _initLoadFontsFromSign = false;
            }

            if (_fonts.ContainsKey(index)) //replace it
                _fonts.Remove(index);

            // A copy re-indexed to the requested slot is stored, so the font manager's own font
            // objects are not placed in this dictionary.
            _fonts.Add(index, list.ElementAt(index - 1).Copy(index));
        }

        public void RemoveFont(int index)
        {
            // This throws KeyNotFoundException, while DmsFontDictionary throws ArgumentException
            // in the same case.
            if (!_fonts.ContainsKey(index))
                throw new KeyNotFoundException(string.Format("Font does not exist at index {0}", index));

            _fonts.Remove(index);
        }
        #endregion

        #region PopulateFonts
        /// <summary>
        /// Clears first, then fills from index 1, so index 0 never holds a font.
        /// </summary>
        private void PopulateFonts()
        {
            var fontList = _fontManager.GetFontList().ToList();

            _fonts.Clear();
            var index = 1;
            foreach(var font in fontList)
            {
                var newFont = font.Copy(index);
                _fonts.Add(index++, newFont);
            }
        }
        #endregion
    }
}
