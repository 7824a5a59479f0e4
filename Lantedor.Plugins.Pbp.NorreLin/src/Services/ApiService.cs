/*
 * Makes the two HTTP calls to the server over the shared HttpClient and sends Basic credentials
 * built from the settings on each call. GetParkingTransactions fetches the current local day's
 * transactions for a zone. IsPlateValid checks one plate in a zone and judges success by the
 * status code inside the response body. Both block on the async calls and throw on a non-success
 * HTTP status.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;
using Lantedor.Plugins.Pbp.NorreLin.Config;
using Lantedor.Plugins.Pbp.NorreLin.Entities;
using Lantedor.Plugins.Pbp.NorreLin.Helpers;
using Lantedor.Plugins.Pbp.NorreLin.Providers;
using Newtonsoft.Json;
using static Lantedor.Plugins.Pbp.NorreLin.Config.NorreLinDefaults;

namespace Lantedor.Plugins.Pbp.NorreLin.Services
{
    public class ApiService : IApiService
    {
        private readonly HttpClient m_httpClient;
        private readonly ConfigurationSettings m_settings;
        public event EventHandler<LogMessageArgs> LogMessageAdded;

        public ApiService(IHttpClientProvider httpClientProvider, ConfigurationSettings settings)
        {
            if (httpClientProvider == null || settings == null)
            {
                throw new ArgumentNullException();
            }

            m_settings = settings;
            // The base address is fixed here from BaseUri, so the relative action paths below
            // resolve against it.
            m_httpClient = httpClientProvider.GetHttpClient(settings.BaseUri);
        }

        /// <inheritdoc />
        public TransactionsResponse GetParkingTransactions(PayServiceZone zone)
        {
            if (zone == null)
            {
                throw new ArgumentNullException();
            }

            // The window runs from local midnight today to local midnight tomorrow: a call at
            // 10:30 gives 00:00:00 of that day as the start and 00:00:00 of the next day as the
            // end.
            var startDateTime = DateTime.Now.Date.ToString(DateTimeFormat);
            var endDateTime = DateTime.Now.Date.AddDays(1).ToString(DateTimeFormat);
            var parameters = new[] {
                (ApiTransactionStartDateKey, startDateTime),
                (ApiTransactionEndDateKey, endDateTime),
                (ApiTransactionAreaIdKey, zone.Id),
                (ApiTransactionSurchageKey, ApiTransactionSurchageValue) };

            var tokenUsernamePassword = TokenAuthorizationBuilder.BuildHeader(m_settings.Username, m_settings.Password);
            // The header is set on the shared client's defaults, so it applies to every later
            // request made through that client.
            m_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(ApiTokenHeader, tokenUsernamePassword);

            // A null base gives a relative URL with no leading slash, such as
            // "externalservices/Reports/GetParkingTransactions?startDateTime=…&ShowSurchargeOnly=false",
            // which resolves beneath BaseUri's path.
            var url = UrlHelper.BuildUrl(null, ApiGetParkingTransactionsAction, parameters);
            var response = m_httpClient.GetAsync(url).Result;
            // Any non-2xx reply throws HttpRequestException, which GetFullPlateInfoForZone logs
            // and rethrows.
            response.EnsureSuccessStatusCode();

            return JsonConvert.DeserializeObject<TransactionsResponse>(response.Content.ReadAsStringAsync().Result);
        }

        /// <inheritdoc />
        public bool IsPlateValid(PayServiceZone zone, string plate)
        {
            if (zone == null || string.IsNullOrEmpty(plate))
            {
                throw new ArgumentException();
            }

            var areaId = (ApiLastChanceLookupAreaIdKey, zone.Id);
            var licensePlate = (ApiLastChanceLookupLicensePlateKey, plate);

            var tokenUsernamePassword = TokenAuthorizationBuilder.BuildHeader(m_settings.Username, m_settings.Password);
            m_httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue(ApiTokenHeader, tokenUsernamePassword);

            var url = UrlHelper.BuildUrl(null, ApiLastChanceLookupAction, areaId, licensePlate);
            var response = m_httpClient.GetAsync(url).Result;
            response.EnsureSuccessStatusCode();

            // A 2xx HTTP reply is not enough: the plate counts as valid only when the body's
            // StatusCode equals 200.
            return JsonConvert.DeserializeObject<LastChanceLookupResponse>(response.Content.ReadAsStringAsync().Result).StatusCode == ApiLastChanceLookupSuccessCode;
        }
    }
}
