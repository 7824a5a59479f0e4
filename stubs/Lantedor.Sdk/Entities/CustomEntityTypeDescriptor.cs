// Stand-in for the platform SDK (Lantedor.Sdk): a kind of entity a plug-in defines, as the system
// configuration registers it.
using System;

namespace Lantedor.Sdk.Entities
{
    public class CustomEntityTypeDescriptor
    {
        public CustomEntityTypeDescriptor(Guid id, string name, CustomEntityTypeCapabilities capabilities, Version version)
        {
            Id = id;
            Name = name;
            Capabilities = capabilities;
            Version = version;
        }

        public Guid Id { get; }

        public string Name { get; }

        public CustomEntityTypeCapabilities Capabilities { get; }

        public Version Version { get; }

        /// <summary>
        /// The image shown for entities of the kind (a WPF image source on the platform).
        /// </summary>
        public object LargeIcon { get; set; }

        public SdkPrivilege ViewPrivilege { get; set; }

        public SdkPrivilege ModifyPrivilege { get; set; }
    }

    [Flags]
    public enum CustomEntityTypeCapabilities
    {
        None = 0,
        CanGenerateEvents = 1,
        CanLinkToZones = 2,
        IsHierarchical = 4
    }

    /// <summary>
    /// A privilege a user needs, by its guid.
    /// </summary>
    public class SdkPrivilege
    {
        public static readonly Guid ViewAreas = new Guid("4C6D0E5B-3F0A-4B8E-9D51-7A2E61C0B101");
        public static readonly Guid ModifyAreas = new Guid("4C6D0E5B-3F0A-4B8E-9D51-7A2E61C0B102");

        public SdkPrivilege(Guid id)
        {
            Id = id;
        }

        public Guid Id { get; }
    }
}
