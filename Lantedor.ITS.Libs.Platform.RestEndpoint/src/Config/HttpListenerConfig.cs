using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Config
{
    public class HttpListenerConfig
    {
        /// <summary>
        /// Indicates whether the HTTP connection should be protected with SSL.
        /// </summary>
        public bool IsHttps { get;}

        /// <summary>
        /// Path to use in the http request
        /// </summary>
        /// <remarks>
        /// For example, 
        /// for URL https://server:80/testpath? the path is /testpath
        /// </remarks>
        public IEnumerable<string> Paths { get; }

        /// <summary>
        /// Port used by the HTTP listener
        /// </summary>
        public int Port { get; }

        /// <summary>
        /// Indicates whether authentication is required
        /// </summary>
        /// <remarks>
        /// Authentication requires <see cref="IEndpointUserAuthenticator"/>
        /// </remarks>
        public bool RequireAuthentication { get;}

        /// <param name="paths">
        /// <see cref="Paths"/>
        /// </param>
        /// <param name="port">
        /// <see cref="Port"/>
        /// </param>
        /// <param name="isHttps">
        /// <see cref="IsHttps"/>
        /// </param>
        /// <param name="requireAuth">
        /// <see cref="RequireAuthentication"/>
        /// </param>
        public HttpListenerConfig(
            IEnumerable<string> paths,
            int port, 
            bool isHttps = true,
            bool requireAuth = true)
        {
            // Checks run before normalizing, so an empty list is rejected before any prefix is
            // built.
            ValidateConstructorArguments(paths, port, isHttps, requireAuth);
            
            // Paths are stored with a leading '/', as the listener prefix format expects.
            Paths = PathHelper.NormalizePaths(paths);
            Port = port;
            IsHttps = isHttps;
            RequireAuthentication = requireAuth;
            
        }

        private void ValidateConstructorArguments(
            IEnumerable<string> paths, 
            int port, 
            bool isHttps,
            bool requireAuth)
        {
            // Basic credentials are only base64-encoded, so requiring them over plain HTTP is
            // refused.
            if (requireAuth && !isHttps)
            {
                throw new ArgumentException(
                    "Use of authentication requires HTTPS"
                    );
            }

            // Count() runs through the sequence once here and again when normalizing.
            if (paths.Count() == 0)
            {
                throw new ArgumentException("At least one endpoint path is required.");
            }

            // Only the valid TCP port range is accepted; 0 and negatives are refused.
            if (port < 1 || port > 65535)
            {
                throw new ArgumentException("Port must be between 1 and 65535, inclusive.");
            }
        }

    }
}
