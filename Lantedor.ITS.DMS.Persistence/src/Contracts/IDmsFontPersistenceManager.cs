/*
 * Declares per-sign font storage: every operation is keyed by a sign Guid, and deletion works by
 * the font's integer index.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Persistence.Utils;

namespace Lantedor.ITS.DMS.Persistence.Contracts
{
    public interface IDmsFontPersistenceManager
    {
        void AddFont(Guid dmsId, IndexedFont font);
        void DeleteFont(Guid dmsId, int index);
        void ReplaceFonts(Guid dmsId, IEnumerable<IndexedFont> fontList);
        IEnumerable<IndexedFont> GetFonts(Guid dmsId);
    }
}
