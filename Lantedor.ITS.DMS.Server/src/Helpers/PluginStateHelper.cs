/*
 * Gives the plugin access to its own role entity. The configuration is kept as serialized text in
 * the role's SpecificConfiguration: it is written through the engine's update queue and read back
 * directly. State entries are passed to the callback given at construction.
 */
using System;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Plugin;

namespace Lantedor.ITS.DMS.Server.Helpers
{
    /// <summary>
    /// The plug-in's state entries and its configuration, kept on its role.
    /// </summary>
    public class PluginStateHelper : IPluginStateHelper
    {
        private readonly Action<PluginStateEntry> m_modifyPluginState;
        private readonly IEngine m_engine;
        private readonly Guid m_pluginGuid;

        public PluginStateHelper(Action<PluginStateEntry> modifyPluginState, IEngine engine, PluginInfo pluginInfo)
        {
            m_modifyPluginState = modifyPluginState;
            m_engine = engine;
            m_pluginGuid = pluginInfo.PluginGuid;
        }

        /// <summary>
        /// The role is looked up on every use. Throws InvalidOperationException when the plugin's
        /// guid names no Role.
        /// </summary>
        private Role Role => m_engine.GetEntity(m_pluginGuid) as Role ?? throw new InvalidOperationException("Unable to find the plugin role");

        public void ModifyPluginState(PluginStateEntry newPluginStateEntry)
        {
            m_modifyPluginState(newPluginStateEntry);
        }

        public void SetConfig(PluginConfiguration pluginConfiguration)
        {
            // The role is resolved and the configuration serialized on the caller's thread, so
            // lookup and serialization errors throw here. The queued update then only assigns the
            // text.
            var role = Role;
            var text = SerializationHelper.Serialize(pluginConfiguration);
            m_engine.QueueUpdate(() => role.SpecificConfiguration = text);
        }

        public PluginConfiguration GetConfig()
        {
            return SerializationHelper.Deserialize<PluginConfiguration>(Role.SpecificConfiguration);
        }

        public State PluginState()
        {
            return Role.RunningState;
        }
    }
}
