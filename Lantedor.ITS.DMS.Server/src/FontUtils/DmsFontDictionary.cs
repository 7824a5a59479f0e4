/*
 * Per-sign font cache kept in step with both the sign and a persistence store. The constructor
 * loads the sign's saved fonts into a dictionary keyed by font index. Adding or removing a font
 * first changes the sign, unless uploads are skipped, then updates the dictionary and the
 * persisted copy. A refresh from the sign starts with InitLoadFontsFromSign, which arms a flag.
 * The next LoadFontFromSign then wipes both cache and store before saving the fetched font, and
 * later loads replace single indexes. GetFontEntries reads either the cache or the sign itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DMSComms;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Utils;

namespace Lantedor.ITS.DMS.Server.FontUtils
{
    public sealed class DmsFontDictionary : IDmsFontDictionary
    {
        /// <summary>
        /// Index to font; expected to hold the same set that the persistence manager holds for
        /// _signId.
        /// </summary>
        private readonly Dictionary<int, Font> _fonts;
        private readonly IDmsFontPersistenceManager _persistenceManager;
        private readonly IDMSComms _sign;
        private readonly Guid _signId;
        private readonly bool _skipFontUpload;
        private bool _disposedValue;
        private bool _loadFontsFromSignInit;

        public DmsFontDictionary(Guid signId, IDMSComms sign, IDmsFontPersistenceManager persistenceManager, bool skipFontUpload)
        {
            _signId = signId;
            _sign = sign;
            _persistenceManager = persistenceManager;
            _skipFontUpload = skipFontUpload;

            //populate font dictionary
            var fonts = persistenceManager.GetFonts(signId);
            // ToDictionary throws if persistence returns two fonts with the same index.
            _fonts = fonts.ToDictionary(x => x.Index, y => y.Font);
        }

        public void Dispose()
        {
            _fonts.Clear();            
        }

        #region IDmsFontDictionary Members

        public void AddFont(Font font, int index)
        {
            if (font == null)
                throw new ArgumentNullException("font");

            // Only a slot holding a valid font counts as taken. A zero-height entry, or one whose
            // status is NotDefined, Stored or NotPresent, may be overwritten, which is why the
            // replace branch below exists.
            if (IsIndexInUse(index))
                throw new ArgumentException(string.Format("Font already exists at index {0}", index));

            // The sign is written before the cache. If StoreFont throws, neither the dictionary
            // nor persistence changes.
            if (!_skipFontUpload)
                _sign.StoreFont(index, font);

            // Replacing means deleting the persisted font and then adding the new one, so the
            // store never holds two fonts at one index.
            if (_fonts.ContainsKey(index)) //replace it
            {
                _fonts.Remove(index);
                _persistenceManager.DeleteFont(_signId, index);
            }
            _fonts.Add(index, font);
            _persistenceManager.AddFont(_signId, new IndexedFont(font, index));
        }

        public void InitLoadFontsFromSign()
        {
            _loadFontsFromSignInit = true;
        }

        public Font GetFont(int index)
        {
            if (!_fonts.TryGetValue(index, out var value))
                throw new KeyNotFoundException("index");

            return value;
        }

        /// <summary>
        /// With getFromSign set, the sign's list is returned directly and the local cache is
        /// neither read nor updated.
        /// </summary>
        public IEnumerable<FontEntry> GetFontEntries(bool getFromSign = false)
        {
            if (!getFromSign)
            {
                var list = _fonts.Select(x => x.Value.Info).ToList();
                return list;
            }

            //ignore locally saved fonts; get from sign and rebuild fonts cache...
            return _sign.GetFontList(true);
        }

        public IEnumerable<Font> GetFonts()
        {
            return _fonts.Values.ToList();
        }

        /// <summary>
        /// The font is read from the sign before anything is cleared, so a failing read leaves the
        /// cache intact. After InitLoadFontsFromSign, loading indexes 1 to 3 leaves exactly those
        /// three fonts in cache and store.
        /// </summary>
        public void LoadFontFromSign(int index)
        {
            var font = _sign.GetFont(index, false);

            if (_loadFontsFromSignInit)
            {
                _fonts.Clear();
                _persistenceManager.ReplaceFonts(_signId, new List<IndexedFont>());
                _loadFontsFromSignInit = false;
            }

            if (_fonts.ContainsKey(index)) //replace it
            {
                _fonts.Remove(index);
                _persistenceManager.DeleteFont(_signId, index);
            }
            _fonts.Add(index, font);
            _persistenceManager.AddFont(_signId, new IndexedFont(font, index));
        }

        /// <summary>
        /// An unknown index throws before the sign is touched.
        /// </summary>
        public void RemoveFont(int index)
        {
            if (!_fonts.ContainsKey(index))
                throw new ArgumentException(string.Format("Font does not exist at index {0}", index));

            if (!_skipFontUpload)
                _sign.DeleteFont(index);

            _fonts.Remove(index);
            _persistenceManager.DeleteFont(_signId, index);
        }

        #endregion

        #region IsIndexInUse

        /// <summary>
        /// Returns true if the index is being used by a font
        /// </summary>
        private bool IsIndexInUse(int index)
        {
            if (!_fonts.TryGetValue(index, out var value))
                return false;

            if (value.Info.FontHeight == 0) //valid font must have height > 0
                return false;

            if (value.Info.FontStatus == FontStatus.NotDefined || value.Info.FontStatus == FontStatus.Stored || value.Info.FontStatus == FontStatus.NotPresent)
                return false;

            return true;
        }
        #endregion
    }
}
