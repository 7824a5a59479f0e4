/*
 * Disposable contract for the set of signs. It covers creating and deleting signs, with an out
 * error message, and exposes them by Guid in EntityDictionary. It also loads from the database,
 * reports used and common fonts, and applies configuration, tagged-message, category-filter and
 * copy updates.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

using DMSComms;

using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Dms;

using Font = DMSComms.Font;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IEntityManager : IDisposable
    {
        Guid CreateDms(string name, UserInfo user, Guid areaGuid, DmsModel model, ControlMode controlMode, out string errorMsg);

        bool DeleteDms(Guid entityGuid, UserInfo user, out string errorMsg);
        Dictionary<Guid, Server.DMS> EntityDictionary { get; }

        HashSet<Guid> GetUsedFonts();

        IEnumerable<Font> GetCommonFonts();

        void InitializeFromDb();

        void UpdateConfiguration(PluginConfiguration config);
        void UpdateTaggedMessages(string tagName, bool isSelected, int tagId = 0);
        void UpdateDmsCategoryFilters(Guid signId, IEnumerable<CategoryFilter> filters);
        void CopyDms(DMSInfo source, List<Guid> destinations);

    }
}
