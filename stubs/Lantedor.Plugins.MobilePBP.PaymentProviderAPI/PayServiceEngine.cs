// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
using System;
using System.Collections.Generic;
using System.Globalization;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Interfaces;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;

namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI
{
    /// <summary>
    /// Base class of a payment engine. The host sets the instance identity and disposes the engine.
    /// </summary>
    public abstract class PayServiceEngine : IPayServiceEngine
    {
        public Guid InstanceId { get; set; }

        public string InstanceName { get; set; }

        public abstract object Configuration { get; set; }

        public abstract IPayServiceEngineDescriptor Descriptor { get; }

        public abstract event EventHandler<LogMessageArgs> LogMessage;

        public abstract IEnumerable<PlateInfo> GetFullPlateInfoForZone(PayServiceZone zone, out string continuationToken);

        public abstract string GetLocalizedString(string stringKey, CultureInfo culture);

        public abstract IEnumerable<PayServiceZone> GetPayServiceZones();

        public abstract void InitializeEngine();

        public abstract bool IsPlateExpired(IEnumerable<PayServiceZone> zones, string plate);

        public abstract bool ValidateVersion();

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected abstract void Dispose(bool disposing);
    }
}
