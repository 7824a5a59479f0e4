using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Lantedor.ITS.DMS.Client.Helpers;
using Lantedor.ITS.DMS.Client.Properties;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.ConfigPages
{
    /// <summary>
    /// Config page of how the server reaches and drives a sign: control mode, address, SNMP
    /// credentials, polling and timeouts, kept in the sign's configuration XML. The view binds to
    /// Config; any value it writes marks the page dirty.
    /// </summary>
    public sealed class DMSPropertiesConfigPage : DmsEntityConfigPage
    {
        protected override string Name => Resources.STE_LABEL_PROPERTIES;

        protected override ImageSource Image => new BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Client;Component/Resources/dms-small.png"));

        public DMSConfiguration Config { get; private set; } = new DMSConfiguration();

        public string ModelName => DmsModelName.Get(Config.Model);

        public List<KeyValuePair<ControlMode, string>> ControlModes { get; } = Enum.GetValues(typeof(ControlMode)).Cast<ControlMode>()
            .Select(m => new KeyValuePair<ControlMode, string>(m, ControlModeHelper.GetControlModeName(m))).ToList();

        public Array SnmpVersions { get; } = Enum.GetValues(typeof(DmsCommSnmpVersion));

        public Array AuthProtocols { get; } = Enum.GetValues(typeof(DMSCommAuthProtocol));

        public Array PrivProtocols { get; } = Enum.GetValues(typeof(DMSCommPrivProtocol));

        protected override void Initialize()
        {
            var view = new DMSPropertiesConfigPageView { DataContext = this };
            // The view's bindings notify on source update, so each value the user changes lands here.
            Binding.AddSourceUpdatedHandler(view, (sender, args) => IsDirty = true);
            View = view;
        }

        protected override void Refresh()
        {
            var config = ReadConfiguration();
            if (config == null)
                return;

            Config = config;
            IsDirty = false;
            OnPropertyChanged(string.Empty);
        }

        /// <summary>
        /// The stored XML is read again and only the values this page shows are overwritten, so
        /// what the sign's other pages saved is kept.
        /// </summary>
        protected override void Save()
        {
            SaveConfiguration(config =>
            {
                config.ControlMode = Config.ControlMode;
                config.ExternalId = Config.ExternalId;
                config.IPAddress = Config.IPAddress;
                config.Port = Config.Port;
                config.DropAddress = Config.DropAddress;
                config.Community = Config.Community;
                config.SnmpVersion = Config.SnmpVersion;
                config.Username = Config.Username;
                config.AuthProtocol = Config.AuthProtocol;
                config.AuthKey = Config.AuthKey;
                config.PrivProtocol = Config.PrivProtocol;
                config.PrivKey = Config.PrivKey;
                config.PollIntervalSeconds = Config.PollIntervalSeconds;
                config.CommTimeoutSeconds = Config.CommTimeoutSeconds;
                config.MaxCommRetries = Config.MaxCommRetries;
                config.CommLostTimeoutMins = Config.CommLostTimeoutMins;
                config.InterCommandDelaySeconds = Config.InterCommandDelaySeconds;
                config.IsMessageDiscrepancyCheckEnabled = Config.IsMessageDiscrepancyCheckEnabled;
            });
        }
    }
}
