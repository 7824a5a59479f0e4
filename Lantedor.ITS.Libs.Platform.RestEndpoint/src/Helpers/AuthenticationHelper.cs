/*
 * Decides request authorization and parses Basic credentials. IsAuthorized lets everything through
 * when authentication is off, refuses when no authenticator exists, and otherwise passes the
 * request's absolute path and raw Authorization header to the authenticator. ParseBasicAuthHeader
 * turns a header of the form Basic followed by base64 text into a UserCredentials, throwing on
 * malformed input.
 */
using System;
using System.Net;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public static class AuthenticationHelper
    {
        public static bool IsAuthorized(HttpListenerContext context, bool requireAuth, IEndpointUserAuthenticator userAuthenticator)
        {

            if (!requireAuth)
            {
                return true;
            }

            if (userAuthenticator == null)
            {
                //No authenticator was specified..
                return false;
            }
                        
            // A missing header becomes an empty string, so the authenticator receives non-null
            // text.
            var authHeader = context.Request.Headers["Authorization"] ?? string.Empty;

            return userAuthenticator.IsAuthorized(context.Request.Url.AbsolutePath,authHeader);
        }

        public static UserCredentials ParseBasicAuthHeader(string authHeader)
        {
            var tokens = authHeader.Split(' ');

            if (tokens.Length != 2)
            {
                throw new ArgumentException("Auth header does not contain 2 tokens separated by a space");
            }

            if (tokens[0].Trim().ToLower() != "basic")
            {
                throw new ArgumentException("Auth header does not contain Basic authentication");
            }

            // Convert.FromBase64String throws FormatException on invalid base64, and that
            // exception propagates to the caller.
            var valueBytes = Convert.FromBase64String(tokens[1].Trim());

            // The split limit of 2 keeps colons inside the password: user:pa:ss yields user and
            // pa:ss.
            var auth = System.Text.Encoding.UTF8.GetString(valueBytes).Split(new[] { ':' }, 2);

            if (auth.Length != 2)
            {
                throw new ArgumentException("Auth header Basic authentication decoded value does not contain user:password");
            }

            return new UserCredentials(auth[0], auth[1]);
        }
    }
}
