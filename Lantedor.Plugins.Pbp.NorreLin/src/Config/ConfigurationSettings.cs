using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Configuration;
using Lantedor.Plugins.Pbp.NorreLin.Properties;

namespace Lantedor.Plugins.Pbp.NorreLin.Config
{
    /// <summary>
    /// This class represents configuration settings for this NorreLin provider.
    /// </summary>
    public class ConfigurationSettings
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ConfigurationSettings"/> class.
        /// </summary>
        public ConfigurationSettings()
        {
            // BaseUri needs a trailing slash. Relative action paths resolve against it, and
            // without the slash its last segment would be replaced.
            BaseUri = @"https://<ServerName>/";
        }

        [Label(nameof(Resources.STE_LABEL_BASE_URI))]
        [SettingType(SettingType.Text)]
        public string BaseUri { get; set; }

        /// <summary>
        /// Username and Password must be non-null before any API call, or BuildHeader throws.
        /// </summary>
        [Label(nameof(Resources.STE_LABEL_USERNAME))]
        [SettingType(SettingType.Text)]
        public string Username { get; set; }

        [Label(nameof(Resources.STE_LABEL_PASSWORD))]
        [SettingType(SettingType.Password)]
        public string Password { get; set; }

        /// <summary>
        /// The file holds one "first,second" line per zone and is read by ZonesProvider.
        /// </summary>
        [Label(nameof(Resources.STE_LABEL_PERMITTYPES_FILEPATH))]
        [SettingType(SettingType.Text)]
        public string PermitTypesFilePath { get; set; }
    }
}
