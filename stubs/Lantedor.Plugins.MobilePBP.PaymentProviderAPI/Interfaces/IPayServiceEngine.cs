// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;

namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Interfaces
{
    /// <summary>
    /// A payment engine as the host calls it.
    /// </summary>
    public interface IPayServiceEngine : IDisposable
    {
        object Configuration { get; set; }

        IPayServiceEngineDescriptor Descriptor { get; }

        event EventHandler<LogMessageArgs> LogMessage;

        IEnumerable<PlateInfo> GetFullPlateInfoForZone(PayServiceZone zone, out string continuationToken);

        string GetLocalizedString(string stringKey, CultureInfo culture);

        IEnumerable<PayServiceZone> GetPayServiceZones();

        void InitializeEngine();

        bool IsPlateExpired(IEnumerable<PayServiceZone> zones, string plate);

        bool ValidateVersion();
    }

    /// <summary>
    /// Exported through MEF by a payment-provider plug-in; the host finds it and creates engines.
    /// </summary>
    public interface IPayServiceEngineDescriptor
    {
        string Description { get; }

        Image Icon { get; }

        Guid Id { get; }

        string ServiceName { get; }

        IPayServiceEngine CreateEngine();
    }
}
