/*
 * Immutable holder for the plugin's Guid, registered as an instance in the IoC container.
 */
using System;

namespace Lantedor.ITS.DMS.Server.Composition
{
    public class PluginInfo
    {
        public PluginInfo(Guid pluginGuid)
        {
            PluginGuid = pluginGuid;
        }

        public Guid PluginGuid { get; }
    }
}
