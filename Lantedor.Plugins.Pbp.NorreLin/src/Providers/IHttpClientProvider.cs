using System;
using System.Net.Http;

namespace Lantedor.Plugins.Pbp.NorreLin.Providers
{
    /// <summary>
    /// Declares the contract that implements a simple HttpClient provider.
    /// </summary>
    public interface IHttpClientProvider : IDisposable
    {
        /// <summary>
        /// Gets an <see cref="HttpClient"/> instance.
        /// </summary>
        /// <param name="baseAddress">Server base address.</param>
        /// <returns>An <see cref="HttpClient"/> instance.</returns>
        HttpClient GetHttpClient(string baseAddress);

        /// <summary>
        /// Resets the <see cref="HttpClient"/> instance.
        /// </summary>
        void ResetHttpClient();
    }
}
