/*
 * Contract for reading and replacing the stored PluginConfiguration, changing the plugin state
 * entry, and querying the current State.
 */
using Lantedor.ITS.DMS.Common;
using Lantedor.Sdk;
using Lantedor.Sdk.Plugin;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IPluginStateHelper
    {
        void ModifyPluginState(PluginStateEntry newPluginStateEntry);

        void SetConfig(PluginConfiguration pluginConfiguration);

        PluginConfiguration GetConfig();

        State PluginState();
    }
}
