/*
 * Turns a push data source configuration into a running object. Only SimpleTextDataSourceConfig is
 * supported. For that type, an HTTP listener endpoint is built from the configured paths, port,
 * HTTPS flag and authentication flag. An EndpointAuthenticator is attached only when
 * authentication is required.
 */
using Lantedor.ITS.DMS.Common.DataSources;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Config;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;
using Lantedor.Sdk;

namespace Lantedor.ITS.DMS.Server.Comms.DataSources.Push
{
    public static class PushDataSourceFactory
    {
        public static PushDataSource Create(PushDataSourceConfig config, IEngine engine)
        {
            // Any other configuration type yields null, so callers must check the result.
            if (config is SimpleTextDataSourceConfig)
                return CreateRestEndpointDataSource(config as SimpleTextDataSourceConfig, engine);
            return null;
        }

        private static SimpleTextDataSource CreateRestEndpointDataSource(SimpleTextDataSourceConfig config, IEngine engine)
        {
            var endpointConfig = new HttpListenerConfig(EndpointConfigHelper.GetPaths(config.Endpoints), config.Port, config.IsHttps, config.RequireAuthentication);
            // When authentication is off, a null authenticator is passed to the endpoint factory.
            var authenticator = config.RequireAuthentication ? new EndpointAuthenticator(engine, config.AuthenticationHostname, config.AuthenticationPort) : null;
            var endpoint = EndpointFactory.CreateHttpListenerEndpoint(endpointConfig, authenticator);
            return new SimpleTextDataSource(config, endpoint);
        }
    }
}
