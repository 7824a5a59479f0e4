/*
 * Starts an HTTP listener endpoint without HTTPS or authentication on the example path and answers
 * GET and POST until Enter is pressed. Each handler prints the request to the console and sets the
 * response text on the event args. Errors are only printed.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Config;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;

namespace RestEndpointExample
{
    /// <summary>
    /// Serves GET and POST on http://127.0.0.1:PORT/example/ and prints each request.
    /// </summary>
    internal static class Program
    {
        private static void Main(string[] args)
        {
            // The first argument must parse as an integer, or int.Parse throws before anything
            // starts. With no arguments the port is 8085.
            var port = args.Length > 0 ? int.Parse(args[0]) : 8085;
            var config = new HttpListenerConfig(new[] { "example" }, port, isHttps: false, requireAuth: false);

            using (var endpoint = EndpointFactory.CreateHttpListenerEndpoint(config))
            {
                endpoint.Get += (s, e) =>
                {
                    Console.WriteLine($"GET {e.EndPoint}?{Format(e.RequestParameters)}");
                    // A missing a parameter reads as null from the NameValueCollection, so the
                    // reply ends in a= with nothing after it.
                    e.ResponseData = $"GET {e.EndPoint} a={e.RequestParameters["a"]}\n";
                };
                endpoint.Post += (s, e) =>
                {
                    Console.WriteLine($"POST {e.EndPoint}?{Format(e.RequestParameters)} body: {e.Body}");
                    e.ResponseData = $"POST received {e.Body.Length} bytes\n";
                };
                endpoint.Error += (s, e) => Console.WriteLine($"Error: {e.Error} {e.OptionalException}");

                endpoint.Start();
                Console.WriteLine($"Listening on http://127.0.0.1:{port}/example/ (Enter to stop)");
                // Blocks until a line is read. Stop then runs before the using block disposes the
                // endpoint.
                Console.ReadLine();
                endpoint.Stop();
            }
        }

        private static string Format(NameValueCollection parameters)
        {
            // Pairs each key with its value, e.g. keys a and b with values 1 and 2 give a=1&b=2. A
            // key sent twice shows its values comma-separated.
            return string.Join("&", parameters.AllKeys.Select(k => k + "=" + parameters[k]));
        }
    }
}
