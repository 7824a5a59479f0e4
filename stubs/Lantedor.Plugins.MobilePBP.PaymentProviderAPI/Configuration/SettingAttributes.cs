// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
using System;

namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Configuration
{
    /// <summary>
    /// How the host edits a setting.
    /// </summary>
    public enum SettingType
    {
        Text,
        Password
    }

    /// <summary>
    /// The resource key of a setting's label; the host looks it up with GetLocalizedString.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class LabelAttribute : Attribute
    {
        public LabelAttribute(string key)
        {
            Key = key;
        }

        public string Key { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class SettingTypeAttribute : Attribute
    {
        public SettingTypeAttribute(SettingType type)
        {
            Type = type;
        }

        public SettingType Type { get; }
    }
}
