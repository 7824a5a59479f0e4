// Stand-in for the platform SDK (Lantedor.Sdk): how a plug-in describes itself to the platform.
using System;

namespace Lantedor.Sdk.Plugin
{
    public abstract class PluginDescriptor
    {
        /// <summary>
        /// The plug-in's kind: the sub-type of the roles it runs in.
        /// </summary>
        public abstract Guid PluginGuid { get; }

        public abstract string Name { get; }
    }

    /// <summary>
    /// Names the descriptor of the plug-in class it marks.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PluginPropertyAttribute : Attribute
    {
        public PluginPropertyAttribute(Type descriptorType)
        {
            DescriptorType = descriptorType;
        }

        public Type DescriptorType { get; }
    }
}
