using System;
using System.Collections.Specialized;
using System.Net;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public static class HttpListenerRequestHelper
    {
        public static NameValueCollection GetRequestParameters(HttpListenerRequest request)
        {
            // Url.Query keeps the leading '?', which is trimmed from the first key below.
            var queryString = request.Url.Query;
            var param = new NameValueCollection();

            var queryStringParts = queryString.Split('&');
            foreach (var t in queryStringParts)
            {

                if (string.IsNullOrWhiteSpace(t))
                {
                    continue;
                }

                // Only the first '=' part is kept as the value, so "a=b=c" gives value "b". Values
                // are not URL-decoded.
                var parameterParts = t.Split('=');

                if (parameterParts.Length == 0)
                {
                    continue;
                }

                var key = parameterParts[0].Trim('?', ' ');
                var value = string.Empty;

                if (parameterParts.Length > 1)
                {
                    value = parameterParts[1].Trim();
                }

                // Add keeps repeated keys, so "?a=1&a=2" reads back as "1,2".
                param.Add(key, value);

            }

            return param;

        }

        /// <summary>
        /// Returns an error message, or an empty string when the request carries a body or query
        /// keys.
        /// </summary>
        public static string ValidatePostRequest(HttpListenerRequest request)
        {
            //These are error conditions, not events
            //Because the API is Rest, this is more like a POST request in Rest
            //where the data can come either from request parameters or the body or both

            var hasQueryParameters = request.QueryString.HasKeys();
            // ContentLength64 is checked too in case HasEntityBody is false while a length was
            // still sent.
            var hasBody = request.HasEntityBody || request.ContentLength64 > 0;

            if (!hasBody && !hasQueryParameters)
            {
                return "Request body is empty / request contains no query parameters.";
            }

            return string.Empty;

        }

    }
}
