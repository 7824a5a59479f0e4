// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
using System;

namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI
{
    /// <summary>
    /// What a payment provider can do, declared on its descriptor.
    /// </summary>
    [Flags]
    public enum PaymentProviderCapability
    {
        None = 0,
        IsPlateExpired = 1,
        ValidateVersion = 2,
        PayServiceZoneAccess = 4
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class SupportedCapabilitiesAttribute : Attribute
    {
        public SupportedCapabilitiesAttribute(PaymentProviderCapability capabilities)
        {
            Capabilities = capabilities;
        }

        public PaymentProviderCapability Capabilities { get; }
    }
}
