// Stand-in for the platform SDK (Lantedor.Sdk): the entity types an entity browser offers.
// Compile-only: the desktop and WPF do not run here.
using System.Collections;
using System.Collections.Generic;

namespace Lantedor.Sdk.Workspace.Services
{
    /// <summary>
    /// Entity types, each with the sub-types it is limited to (none: all of them).
    /// </summary>
    public class EntityTypeCollection : IEnumerable<KeyValuePair<EntityType, byte[]>>
    {
        private readonly List<KeyValuePair<EntityType, byte[]>> m_types = new List<KeyValuePair<EntityType, byte[]>>();

        public void Add(EntityType entityType)
        {
            Add(entityType, new byte[0]);
        }

        public void Add(EntityType entityType, byte[] subTypes)
        {
            m_types.Add(new KeyValuePair<EntityType, byte[]>(entityType, subTypes));
        }

        public IEnumerator<KeyValuePair<EntityType, byte[]>> GetEnumerator() => m_types.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
