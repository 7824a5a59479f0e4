/*
 * Builds a ready-to-use IEndpoint from a HttpListenerConfig. Validation runs first, so a config
 * requiring authentication without an authenticator throws before any HttpListener is created. The
 * listener is then built from the config's port, paths and flags, wrapped in a
 * HttpRequestListenerReader, and passed to HttpEndpoint with the authentication flag and
 * authenticator.
 */
using System;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Comms;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Config;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public static class EndpointFactory
    {
        public static IEndpoint CreateHttpListenerEndpoint(
            HttpListenerConfig config,
            IEndpointUserAuthenticator authenticator = null)
        {
            Validate(config, authenticator);

            var httpListener = HttpListenerHelper.CreateListener(
                config.Port,
                config.Paths,
                config.IsHttps,
                config.RequireAuthentication);

            return new HttpEndpoint(
                new HttpRequestListenerReader(httpListener),
                config.RequireAuthentication)
            {
                UserAuthenticator = authenticator
            };

        }

        private static void Validate(HttpListenerConfig config, 
            IEndpointUserAuthenticator authenticator)
        {
            // When authentication is off, a null authenticator is accepted.
            if (config.RequireAuthentication && authenticator == null)
            {
                throw new ArgumentException(
                    "Authenticator cannot be null when authentication is required.");
            }
        }
    }
}
