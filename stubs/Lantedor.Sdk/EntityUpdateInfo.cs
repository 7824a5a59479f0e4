// Stand-in for the platform SDK (Lantedor.Sdk): one entity named in an entity event.
using System;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk
{
    public class EntityUpdateInfo
    {
        internal EntityUpdateInfo(Entity entity)
        {
            EntityGuid = entity.Guid;
            EntityType = entity.EntityType;
        }

        public Guid EntityGuid { get; }

        public EntityType EntityType { get; }
    }
}
