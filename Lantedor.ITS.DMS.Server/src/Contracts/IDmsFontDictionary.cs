using System;
using System.Collections.Generic;

using Font = DMSComms.Font;
using FontEntry = DMSComms.FontEntry;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    /// <summary>
    /// A font dictionary contains fonts that can be used when uploading a message.
    /// It is coupled to a specific DMS.
    /// </summary>
    public interface IDmsFontDictionary : IDisposable
    {
        /// <summary>
        /// Fonts are addressed by their slot index on the sign, not by Guid.
        /// </summary>
        Font GetFont(int index);

        void AddFont(Font font, int index);

        void RemoveFont(int index);

        /// <summary>
        /// With getFromSign true the entries are read from the sign instead of the local copy.
        /// </summary>
        IEnumerable<FontEntry> GetFontEntries(bool getFromSign = false);

        IEnumerable<Font> GetFonts();

        /// <summary>
        /// Loads the initial set of fonts from the sign.
        /// </summary>
        void InitLoadFontsFromSign();

        /// <summary>
        /// Reloads the single font in the given slot from the sign.
        /// </summary>
        void LoadFontFromSign(int index);

    }
}
