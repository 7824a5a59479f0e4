using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Configuration;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Interfaces;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;
using Lantedor.Plugins.Pbp.NorreLin.Config;
using Lantedor.Plugins.Pbp.NorreLin.Converters;
using Lantedor.Plugins.Pbp.NorreLin.Properties;
using Lantedor.Plugins.Pbp.NorreLin.Providers;
using Lantedor.Plugins.Pbp.NorreLin.Services;

namespace Lantedor.Plugins.Pbp.NorreLin
{
    /// <summary>
    /// Payment engine for the host. Every API call goes through m_apiService, which stays null
    /// until InitializeEngine has run.
    /// </summary>
    public sealed class NorreLinPaymentProvider : PayServiceEngine
    {
        private readonly IHttpClientProvider m_httpClientProvider;
        private readonly IPlateInfoConverter m_plateInfoConverter;
        private IApiService m_apiService;
        private ConfigurationSettings m_configuration = new ConfigurationSettings();
        private IPayServiceEngineDescriptor m_descriptor;
        private bool m_isDisposed;
        private readonly IZonesProvider m_zonesProvider;

        /// <summary>
        /// Constructor
        /// </summary>
        public NorreLinPaymentProvider()
        {
            // Collaborators are created directly here rather than passed in, so each engine owns
            // its own HttpClient provider.
            m_httpClientProvider = new HttpClientProvider();
            m_plateInfoConverter = new PlateInfoConverter();
            m_zonesProvider = new ZonesProvider();
        }

        /// <summary>
        /// Gets or sets the configuration settings.
        /// </summary>
        public override object Configuration
        {
            get => m_configuration;
            // A value of another type throws InvalidCastException from the cast; null throws
            // ArgumentNullException.
            set => m_configuration = (ConfigurationSettings)value ?? throw new ArgumentNullException();
        }

        /// <summary>
        /// Gets the descriptor.
        /// </summary>
        public override IPayServiceEngineDescriptor Descriptor => m_descriptor ?? (m_descriptor = new NorreLinPaymentProviderDescriptor());

        /// <summary>
        /// Occurs when a log message is generated.
        /// </summary>
        public override event EventHandler<LogMessageArgs> LogMessage;

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">True if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing.
            if (m_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                if (m_apiService != null)
                {
                    // Unsubscribing stops the service's log messages from being relayed through a
                    // disposed engine.
                    m_apiService.LogMessageAdded -= ApiServiceLogMessage;
                }

                // This disposes the HttpClient that m_apiService also holds, so any later request
                // through that service fails.
                m_httpClientProvider.Dispose();
            }

            m_isDisposed = true;
        }

        /// <summary>
        /// Logs the API service messages.
        /// </summary>
        /// <param name="sender">The object sending this event.</param>
        /// <param name="e">Contains event parameters.</param>
        private void ApiServiceLogMessage(object sender, LogMessageArgs e)
        {
            InvokeLogMessage(e);
        }

        /// <summary>
        /// Gets the full plate info for specified zone.
        /// </summary>
        /// <param name="zone">Pay service zone instance.</param>
        /// <param name="continuationToken">The continuation token.</param>
        /// <returns>Returns plate info details in Pay service zone.</returns>
        public override IEnumerable<PlateInfo> GetFullPlateInfoForZone(PayServiceZone zone, out string continuationToken)
        {
            InvokeLogMessage(new LogMessageArgs(@"GetFullPlateInfoForZone() - Started - Zone: " + zone.Id, TraceSeverity.Trace));

            IList<PlateInfo> plates = new List<PlateInfo>();
            // Errors are logged and then rethrown, so a failed fetch never returns an empty list
            // to the caller.
            try
            {
                var parkingInfo = m_apiService.GetParkingTransactions(zone);
                plates = m_plateInfoConverter.ConvertToPlateInfo(parkingInfo);

                InvokeLogMessage(new LogMessageArgs($"GetFullPlateInfoForZone() - Completed - Zone: {zone.Name}, plate count: {plates.Count}", TraceSeverity.Information));
            }
            catch (Exception ex)
            {
                InvokeLogMessage(new LogMessageArgs($"Error in {nameof(GetFullPlateInfoForZone)}()", TraceSeverity.Error, ex));
                throw;
            }

            // The token is always the current UTC tick count and is set only when the fetch
            // succeeded.
            continuationToken = DateTime.UtcNow.Ticks.ToString();
            return plates;
        }

        /// <summary>
        /// Gets the localized string.
        /// </summary>
        /// <param name="stringKey">The string key.</param>
        /// <param name="culture">The culture.</param>
        /// <returns>
        /// Null if the key is not found. Or the value of the string in the current culture specified.
        /// </returns>
        public override string GetLocalizedString(string stringKey, CultureInfo culture)
        {
            var retVal = stringKey;

            // A null or empty key is returned unchanged without a lookup.
            if (string.IsNullOrEmpty(retVal))
            {
                return retVal;
            }

            try
            {
                // For a missing key GetString returns null rather than throwing, so only lookup
                // exceptions reach the fallback.
                retVal = Resources.ResourceManager.GetString(stringKey, culture);
            }
            catch (Exception)
            {
                try
                {
                    InvokeLogMessage(new LogMessageArgs($"GetLocalizedString() - missing resource, culture: {culture}", TraceSeverity.Warning));

                    // Retries the lookup with the current UI culture.
                    retVal = Resources.ResourceManager.GetString(stringKey);
                }
                catch (Exception)
                {
                    InvokeLogMessage(new LogMessageArgs($"GetLocalizedString() - The string could not be localized", TraceSeverity.Warning));
                    // No assignment succeeded, so retVal still holds the key itself.
                    return retVal;
                }
            }

            return retVal;
        }

        /// <summary>
        /// Gets the pay service zones.
        /// </summary>
        /// <returns>The zones read from the permit types file.</returns>
        public override IEnumerable<PayServiceZone> GetPayServiceZones()
        {
            var path = m_configuration.PermitTypesFilePath;
            // Returns null, not an empty list, when the file is missing or cannot be parsed.
            return m_zonesProvider.GetZones(path, InvokeLogMessage);
        }

        /// <summary>
        /// Function called to initialize the engine and is guaranteed to be called after the settings are changed.
        /// </summary>
        public override void InitializeEngine()
        {
            try
            {
                // Detaching the old service first keeps log messages from being relayed twice
                // after re-initialization.
                if (m_apiService != null)
                {
                    m_apiService.LogMessageAdded -= ApiServiceLogMessage;
                }

                // This must come before the service is built, because the provider returns its
                // cached client and ignores a changed BaseUri until reset.
                m_httpClientProvider.ResetHttpClient();

                m_apiService = new ApiService(m_httpClientProvider, m_configuration);
                m_apiService.LogMessageAdded += ApiServiceLogMessage;
            }
            catch (Exception e)
            {
                InvokeLogMessage(new LogMessageArgs($"Error in {nameof(InitializeEngine)}()", TraceSeverity.Error, e));
                // After logging, the exception is rethrown so the host still sees the failure.
                throw;
            }
        }

        /// <summary>
        /// Determines whether the plate is not valid in any of the specified zones.
        /// </summary>
        /// <param name="zones">The zones.</param>
        /// <param name="plate">The plate.</param>
        /// <returns>True if the plate is expired.</returns>
        public override bool IsPlateExpired(IEnumerable<PayServiceZone> zones, string plate)
        {
            InvokeLogMessage(new LogMessageArgs("IsPlateExpired() - Started - Plate: " + plate, TraceSeverity.Trace));

            // Any stops at the first zone where the plate validates. An empty zone list gives
            // true. Lookup exceptions are not caught here.
            return !zones.Any(zone => m_apiService.IsPlateValid(zone, plate));
        }

        /// <summary>
        /// Validates the version.
        /// </summary>
        /// <returns>Always true.</returns>
        public override bool ValidateVersion()
        {
            return true;
        }

        /// <summary>
        /// Invokes the log message facility.
        /// </summary>
        /// <param name="e">Contains event parameters.</param>
        private void InvokeLogMessage(LogMessageArgs e)
        {
            if (e != null)
            {
                // Stamps the instance identity on every message, including those relayed from the
                // API service.
                e.ServiceGuid = InstanceId;
                e.ServiceName = InstanceName;
            }

            // A null argument is passed on to subscribers without stamping.
            LogMessage?.Invoke(this, e);
        }
    }
}
