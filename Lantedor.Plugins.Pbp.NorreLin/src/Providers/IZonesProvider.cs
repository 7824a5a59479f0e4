using System;
using System.Collections.Generic;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;

namespace Lantedor.Plugins.Pbp.NorreLin.Providers
{
    /// <summary>
    /// Defines the contract that implements a provider for retrieving zones.
    /// </summary>
    public interface IZonesProvider
    {
        /// <summary>
        /// Gets the zones.
        /// </summary>
        /// <param name="permitTypesFilePath">The permit types file path.</param>
        /// <param name="log">Logger function.</param>
        IList<PayServiceZone> GetZones(string permitTypesFilePath, Action<LogMessageArgs> log);
    }
}
