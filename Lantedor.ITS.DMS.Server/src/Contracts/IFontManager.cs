using System;
using System.Collections.Generic;

using DMSComms;

using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Persistence.Models;

using Font = DMSComms.Font;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IFontManager
    {
        /// <summary>
        /// Each entry pairs the comms Font with its persisted DmsFont record.
        /// </summary>
        Dictionary<Guid, Tuple<Font, DmsFont>> FontDictionary { get; }

        /// <summary>
        /// Tells whether the in-memory dictionary matches the database; callers set and clear it.
        /// </summary>
        bool IsSyncedWithDb { get; set; }

        void AddFont(Guid guid, Font font);

        Font DefaultFont();

        Guid DefaultFontGuid();

        /// <summary>
        /// The default font and its Guid are always set together.
        /// </summary>
        void SetDefaultFont(Font font, Guid fontGuid);

        /// <summary>
        /// Clears the in-memory font entries.
        /// </summary>
        void DeleteAllEntries();

        Font GetFont(Guid guid);

        /// <summary>
        /// Gets all the fonts in the font dictionary, as a Dictionary type of fonts indexed by FontGuid.
        /// </summary>
        Dictionary<Guid, FontInfo> GetFontInfoDictionary(HashSet<Guid> usedFontGuids);

        /// <summary>
        /// Gets all the fonts in the font dictionary, as a list.
        /// </summary>
        /// <returns>List of the fonts</returns>
        IEnumerable<Font> GetFontList();

        /// <summary>
        /// Reloads the dictionary from the database.
        /// </summary>
        void InitializeFromDb();

        void RemoveFont(Guid guid);
    }
}
