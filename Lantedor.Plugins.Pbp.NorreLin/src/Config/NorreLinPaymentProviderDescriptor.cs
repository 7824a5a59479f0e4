/*
 * Describes the engine to a MEF host: it is exported as IPayServiceEngineDescriptor with three
 * declared capabilities, a fixed Id and service name, and a factory for the engine.
 */
using System;
using System.ComponentModel.Composition;
using System.Drawing;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Interfaces;
using Lantedor.Plugins.Pbp.NorreLin.Properties;

namespace Lantedor.Plugins.Pbp.NorreLin.Config
{
    [Export(typeof(IPayServiceEngineDescriptor))]
    [SupportedCapabilities(PaymentProviderCapability.IsPlateExpired |
        PaymentProviderCapability.ValidateVersion |
        PaymentProviderCapability.PayServiceZoneAccess)]
    public class NorreLinPaymentProviderDescriptor : IPayServiceEngineDescriptor
    {
        /// <inheritdoc />
        public string Description => null;

        /// <inheritdoc />
        public Image Icon => Resources.autovu;

        /// <inheritdoc />
        public Guid Id => new Guid("D3B472F7-D948-4051-9FB5-4EBA2269EBF8");

        /// <inheritdoc />
        public string ServiceName => @"DCA-M";

        /// <inheritdoc />
        public IPayServiceEngine CreateEngine()
        {
            // Each call builds a separate engine; its configuration must be set and
            // InitializeEngine called before it can reach the API.
            return new NorreLinPaymentProvider();
        }
    }
}
