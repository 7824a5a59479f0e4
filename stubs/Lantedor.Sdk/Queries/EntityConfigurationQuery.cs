// Stand-in for the platform SDK (Lantedor.Sdk): the entity configuration report, answered from
// the engine's own entities.
using System;
using System.Data;
using System.Linq;

namespace Lantedor.Sdk.Queries
{
    /// <summary>
    /// Returns one row per entity of the filtered kinds, with the entity's guid in the "Guid"
    /// column, in a fixed order. With a PageSize, page Page (from 1) is returned with one row more
    /// when another page follows.
    /// </summary>
    public class EntityConfigurationQuery : ReportQuery
    {
        private readonly Engine m_engine;

        internal EntityConfigurationQuery(Engine engine)
        {
            m_engine = engine;
        }

        public EntityTypeFilter EntityTypeFilter { get; } = new EntityTypeFilter();

        /// <summary>
        /// Every entity is held in memory, so there is nothing more to download.
        /// </summary>
        public bool DownloadAllRelatedData { get; set; }

        /// <summary>
        /// 0 returns every row on one page.
        /// </summary>
        public int PageSize { get; set; }

        public int Page { get; set; } = 1;

        protected override QueryCompletedEventArgs Run()
        {
            var entities = m_engine.GetAllEntities()
                .Where(e => EntityTypeFilter.Contains(e.EntityType))
                .OrderBy(e => e.Guid)
                .AsEnumerable();
            if (PageSize > 0)
                entities = entities.Skip((Page - 1) * PageSize).Take(PageSize + 1);

            var data = new DataTable();
            data.Columns.Add("Guid", typeof(Guid));
            foreach (var entity in entities)
                data.Rows.Add(entity.Guid);

            return new QueryCompletedEventArgs(data, ReportError.NoError);
        }
    }
}
