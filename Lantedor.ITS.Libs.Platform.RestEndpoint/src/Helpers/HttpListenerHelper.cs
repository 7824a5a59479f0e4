/*
 * Creates an unstarted HttpListener with one URL prefix per path on the given port, switching on
 * Basic authentication when required. Starting the listener is left to the caller.
 */
using System.Collections.Generic;
using System.Net;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers
{
    public static class HttpListenerHelper
    {
        public static HttpListener CreateListener(
            int port, 
            IEnumerable<string> paths, 
            bool isHttps,
            bool requireAuth)
        {
            var httpListener = new HttpListener();

            AddListenerPrefixes(httpListener, port, paths, isHttps);

            if (requireAuth)
            {
                httpListener.AuthenticationSchemes = AuthenticationSchemes.Basic;
            }
            
            return httpListener;
        }

        private static void AddListenerPrefixes(HttpListener listener, 
            int port, 
            IEnumerable<string> paths,
            bool isHttps)
        {
            foreach (var path in paths)
            {
                listener.Prefixes.Add(
                    CreatePrefix(path, port, isHttps));
            }
        }

        private static string CreatePrefix(string path, int port, bool isHttps)
        {
            if (!isHttps)
            {
                return $"http://+:{port}{path}/";
            }

            return $"https://+:{port}{path}/";
        }
    }
}
