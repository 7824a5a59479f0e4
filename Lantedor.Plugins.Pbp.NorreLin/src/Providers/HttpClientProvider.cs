/*
 * Holds one lazily created HttpClient that is shared by every ApiService built from this provider.
 * The engine resets it in InitializeEngine, so the next client picks up the current base address.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;

namespace Lantedor.Plugins.Pbp.NorreLin.Providers
{
    public class HttpClientProvider : IHttpClientProvider
    {
        private HttpClient m_httpClient;

        /// <inheritdoc />
        public void Dispose()
        {
            ResetHttpClient();
        }

        /// <inheritdoc />
        public HttpClient GetHttpClient(string baseAddress)
        {
            // Once a client exists, baseAddress is ignored, so a changed address takes effect only
            // after ResetHttpClient.
            if (m_httpClient != null)
            {
                return m_httpClient;
            }

            m_httpClient = new HttpClient { BaseAddress = new Uri(baseAddress) };
            m_httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return m_httpClient;
        }

        /// <inheritdoc />
        public void ResetHttpClient()
        {
            m_httpClient?.Dispose();
            m_httpClient = null;
        }
    }
}
