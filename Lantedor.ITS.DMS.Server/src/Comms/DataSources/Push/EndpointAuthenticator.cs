/*
 * Decides whether a request to a push endpoint may proceed by checking its authorization header. A
 * header that is already in the TimeoutCache is accepted at once. Otherwise the header is
 * authenticated against the Security Center through WebSdkAuthHelper. The resulting user must hold
 * Constants.PrivilegeSetDmsCustomMessage, and the claims must not have expired. Only a header that
 * passes all three checks is cached, with its claim expiration. The synchronous check waits at
 * most 5000 ms for the async chain, and it returns false on a timeout or any exception.
 */
using Common.Logging;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Server.Helpers;
using Lantedor.ITS.DMS.Server.Helpers.Authentication;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.Sdk;
using System;
using System.Threading.Tasks;

namespace Lantedor.ITS.DMS.Server.Comms.DataSources.Push
{
    public class EndpointAuthenticator : IEndpointUserAuthenticator
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(EndpointAuthenticator));
        private readonly string _authHost;
        private readonly int _authPort;
        private readonly IEngine _engine;
        /// <summary>
        /// Accepted headers are stored here with their claim expiration, so later requests with the
        /// same header skip the remote authentication entirely. The constructor argument is passed
        /// straight to TimeoutCache.
        /// </summary>
        private readonly TimeoutCache _cache = new TimeoutCache(60);
        public EndpointAuthenticator(IEngine engine, string authHost, int authPort)
        {
            _engine = engine;
            _authHost = authHost;
            _authPort = authPort;
        }

        public bool IsAuthorized(string path, string authHeader)
        {
            // A cache hit is the only path that avoids the network call.
            if (_cache.Contains(authHeader))
            {
                Logger.Debug("Authenticated using cached Auth header");
                return true;
            }

            return CheckAuthUsingWebSdk(authHeader, _authHost, _authPort);
        }

        /// <summary>
        /// This implementation connects to the Security Center to authenticate the credential...
        /// Other implementations could use a local database or whatever internal credential provider
        /// </summary>
        private bool CheckAuthUsingWebSdk(string authHeader, string host, int port)
        {
            try
            {
                var task = IsAuthorized(authHeader, host, port);
                // If the task faults, Wait or Result throws and the catch below logs it. If the
                // task is still running after 5 seconds, the method logs a timeout and returns
                // false, and the task is left running.
                task.Wait(5000);
                if (task.IsCompleted)
                    return task.Result;
                Logger.Error("Authorization timeout");
            }
            catch (Exception e)
            {
                Logger.Error("Error authenticating.", e);
            }

            return false;
        }

        /// <summary>
        /// The checks run in order: authentication, then privilege, then expiry. The first failure
        /// returns false and nothing is cached.
        /// </summary>
        private async Task<bool> IsAuthorized(string authHeader, string host, int port)
        {
            var claims = await WebSdkAuthHelper.AuthWithSecurityCenterAsync(authHeader, host, port);
            var userId = IdentityClaimHelper.GetUserId(claims);
            var authorized = SdkAuthHelper.IsUserAuthorized(_engine, userId, Constants.PrivilegeSetDmsCustomMessage);
            if (!authorized)
                return false;
            var expiration = IdentityClaimHelper.GetExpirationUtc(claims);
            // Claims that have already expired are rejected even when the user holds the
            // privilege, so stale credentials are never cached.
            if (expiration < DateTime.UtcNow)
                return false;
            _cache.Add(authHeader, expiration);
            return true;
        }
    }
}
