using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Lantedor.ITS.DMS.Server.Helpers.Authentication
{
    /// <summary>
    /// Asks the platform's web SDK whether the user of a Basic Authorization header may sign in.
    /// </summary>
    public static class WebSdkAuthHelper
    {
        private static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };

        /// <summary>
        /// The signed-in user's claims, one per property of the web SDK's answer; none when the web
        /// SDK refuses the credentials. Other failures throw.
        /// </summary>
        public static async Task<IEnumerable<Claim>> AuthWithSecurityCenterAsync(string authHeader, string host, int port)
        {
            using (var request = new HttpRequestMessage(HttpMethod.Get, $"http://{host}:{port}/WebSdk/SignIn"))
            {
                request.Headers.TryAddWithoutValidation("Authorization", authHeader);
                using (var response = await Client.SendAsync(request).ConfigureAwait(false))
                {
                    if (response.StatusCode == HttpStatusCode.Unauthorized || response.StatusCode == HttpStatusCode.Forbidden)
                    {
                        return Enumerable.Empty<Claim>();
                    }

                    response.EnsureSuccessStatusCode();
                    var claims = JObject.Parse(await response.Content.ReadAsStringAsync().ConfigureAwait(false));
                    return claims.Properties().Select(p => new Claim(p.Name, p.Value.ToString())).ToList();
                }
            }
        }
    }
}
