// Stand-in for the platform SDK (Lantedor.Sdk): the system-wide configuration entity.
using System;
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
    }
}
