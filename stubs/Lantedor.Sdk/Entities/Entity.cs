// Stand-in for the platform SDK (Lantedor.Sdk): the base of everything the engine holds.
using System;

namespace Lantedor.Sdk.Entities
{
    public abstract class Entity
    {
        protected Entity(Guid guid, EntityType entityType)
        {
            Guid = guid;
            EntityType = entityType;
        }

        public Guid Guid { get; }

        public EntityType EntityType { get; }
    }
}
