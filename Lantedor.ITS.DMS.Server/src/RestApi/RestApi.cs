/*
 * Starts one HTTP listener per REST endpoint on the shared port from the plug-in configuration,
 * and routes each listener's GET, POST and error events to that endpoint's handlers and the log.
 * If any endpoint fails to start, the constructor stops and disposes the endpoints already started
 * before rethrowing. Dispose stops and releases every listener held.
 */
using System;
using System.Collections.Generic;
using Common.Logging;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Config;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;
using Lantedor.Sdk;

namespace Lantedor.ITS.DMS.Server.RestApi
{
    /// <summary>
    /// Serves each endpoint's path on the configured REST API port, one listener per endpoint,
    /// over HTTP: the plug-in configuration gives the REST API no certificate and no sign-in
    /// settings, and the endpoint library authenticates only over HTTPS.
    /// </summary>
    public sealed class RestApi : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(RestApi));
        private readonly List<IEndpoint> m_endpoints = new List<IEndpoint>();

        public RestApi(IEngine engine, PluginConfiguration config, IEnumerable<RestApiEndpoint> apiEndpoints)
        {
            if (config == null)
            {
                throw new ArgumentNullException(nameof(config));
            }

            try
            {
                foreach (var apiEndpoint in apiEndpoints)
                {
                    // Each listener is given only this endpoint's relative path on the common
                    // port.
                    var endpoint = EndpointFactory.CreateHttpListenerEndpoint(new HttpListenerConfig(new[] { apiEndpoint.RelativePath }, config.RestApiPort, false, false));
                    endpoint.Get += apiEndpoint.DoGet;
                    endpoint.Post += apiEndpoint.DoPost;
                    // The foreach variable is fresh on each pass, so each error handler logs its
                    // own endpoint's path.
                    endpoint.Error += (sender, e) => Logger.Error($"REST API {apiEndpoint.RelativePath}: {e.Error}", e.OptionalException);
                    // The endpoint is added before Start, so if Start throws, the catch block's
                    // Dispose still stops and releases it.
                    m_endpoints.Add(endpoint);
                    endpoint.Start();
                    Logger.Info($"REST API serving {apiEndpoint.RelativePath} on port {config.RestApiPort}");
                }
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public void Dispose()
        {
            foreach (var endpoint in m_endpoints)
            {
                // Each endpoint is stopped in its own try, so one endpoint that fails to stop does
                // not keep the rest running.
                try
                {
                    endpoint.Stop();
                    endpoint.Dispose();
                }
                catch (Exception ex)
                {
                    Logger.Warn("Error stopping a REST API endpoint.", ex);
                }
            }

            // Emptying the list makes a second Dispose do nothing.
            m_endpoints.Clear();
        }
    }
}
