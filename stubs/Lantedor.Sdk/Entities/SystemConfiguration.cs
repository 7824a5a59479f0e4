// Stand-in for the platform SDK (Lantedor.Sdk): the system-wide configuration entity.
using System;
using System.Collections.Generic;
using Lantedor.Sdk.Entities.CustomEvents;

namespace Lantedor.Sdk.Entities
{
    /// <summary>
    /// The one system configuration entity, always found under SystemConfigurationGuid.
    /// </summary>
    public class SystemConfiguration : Entity
    {
        public static readonly Guid SystemConfigurationGuid = new Guid("00000000-0000-0000-0000-000000000007");

        public SystemConfiguration() : base(SystemConfigurationGuid, EntityType.SystemConfiguration)
        {
            CustomEventService = new CustomEventService(this);
        }

        public CustomEventService CustomEventService { get; }

        private readonly Dictionary<Guid, CustomEntityTypeDescriptor> m_customEntityTypes = new Dictionary<Guid, CustomEntityTypeDescriptor>();

        /// <summary>
        /// Null when no custom entity type has that id.
        /// </summary>
        public CustomEntityTypeDescriptor GetCustomEntityTypeDescriptor(Guid customEntityTypeId)
        {
            lock (m_customEntityTypes)
            {
                return m_customEntityTypes.TryGetValue(customEntityTypeId, out var descriptor) ? descriptor : null;
            }
        }

        public void AddOrUpdateCustomEntityType(CustomEntityTypeDescriptor descriptor)
        {
            lock (m_customEntityTypes)
            {
                m_customEntityTypes[descriptor.Id] = descriptor;
            }
        }
    }
}
