// Stand-in for the platform SDK (Lantedor.Sdk): the kinds of entity a query returns.
using System.Collections.Generic;

namespace Lantedor.Sdk.Queries
{
    public class EntityTypeFilter
    {
        private readonly HashSet<EntityType> m_entityTypes = new HashSet<EntityType>();

        internal EntityTypeFilter()
        {
        }

        /// <summary>
        /// Given no sub-types, as every caller does, every entity of that kind is returned.
        /// </summary>
        public void Add(EntityType entityType, params byte[] subTypes)
        {
            m_entityTypes.Add(entityType);
        }

        internal bool Contains(EntityType entityType)
        {
            return m_entityTypes.Contains(entityType);
        }
    }
}
