// Loopback replacement of the remote travel-time service that the TravelTimeEngine (003) polls: it answers
// the inventory and status paths from the JSON data files in a folder (PATH.do is answered with PATH.json),
// checks the client id and the token or the shared-secret signature, and records the detections posted to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TravelTimeService
{
    public sealed class TravelTimeServiceServer : IDisposable
    {
        private const string PostDataPath = "postData.do";

        private static readonly string[] s_dataPaths =
        {
            "getNetworksJSON.do",
            "exportNodeInventoryJSON.do",
            "exportLinkInventoryJSON.do",
            "exportRouteInventoryJSON.do",
            "exportCurrentRouteStatusJSON.do",
            "exportCurrentLinkStatusJSON.do",
            "exportCurrentExtStatusJSON.do"
        };

        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_clientId;
        private readonly string m_token;
        private readonly string m_dataFolder;
        private readonly List<JObject> m_detections = new List<JObject>();

        /// <summary>
        /// Raised with one line for each request served.
        /// </summary>
        public event EventHandler<string> Request;

        /// <summary>
        /// The token is what the client sends as it is, or, when it signs its requests, the shared secret.
        /// </summary>
        public TravelTimeServiceServer(int port, string clientId, string token, string dataFolder)
        {
            m_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            m_clientId = clientId;
            m_token = token;
            m_dataFolder = dataFolder;
        }

        /// <summary>
        /// The detection submissions received so far, in the order they came.
        /// </summary>
        public IReadOnlyList<JObject> Detections
        {
            get
            {
                lock (m_detections)
                {
                    return m_detections.ToList();
                }
            }
        }

        public void Start()
        {
            m_listener.Start();
            Task.Run(() => Listen());
        }

        public void Dispose()
        {
            m_listener.Close();
        }

        private void Listen()
        {
            while (m_listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = m_listener.GetContext();
                }
                catch (Exception) when (!m_listener.IsListening)
                {
                    return;
                }
                catch (HttpListenerException)
                {
                    continue;
                }

                var status = Serve(context.Request, out var body, out var note);
                Request?.Invoke(this, $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {status}{note}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Serve(HttpListenerRequest request, out string body, out string note)
        {
            note = string.Empty;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            var action = path.Substring(path.LastIndexOf('/') + 1);
            try
            {
                if (request.HttpMethod == "POST" && Is(action, PostDataPath))
                {
                    string text;
                    using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
                    {
                        text = reader.ReadToEnd();
                    }
                    var submission = JObject.Parse(text);
                    lock (m_detections)
                    {
                        m_detections.Add(submission);
                    }
                    note = " " + submission.ToString(Formatting.None);
                    body = Result(true, null);
                    return (int)HttpStatusCode.OK;
                }

                var dataPath = s_dataPaths.FirstOrDefault(p => Is(action, p));
                if (request.HttpMethod == "GET" && dataPath != null)
                {
                    if (!IsAuthorized(ParseQuery(request.RawUrl)))
                    {
                        body = Result(false, "Unknown client id or wrong token.");
                        return (int)HttpStatusCode.Unauthorized;
                    }

                    // Read on every request, so a changed file is served from the next poll on.
                    var file = Path.Combine(m_dataFolder, Path.GetFileNameWithoutExtension(dataPath) + ".json");
                    if (!File.Exists(file))
                    {
                        body = Result(false, "No data for " + dataPath + ".");
                        return (int)HttpStatusCode.NotFound;
                    }
                    body = JToken.Parse(File.ReadAllText(file)).ToString(Formatting.None);
                    return (int)HttpStatusCode.OK;
                }
            }
            catch (JsonException e)
            {
                body = Result(false, e.Message);
                return (int)HttpStatusCode.BadRequest;
            }
            catch (Exception e)
            {
                body = Result(false, e.Message);
                return (int)HttpStatusCode.InternalServerError;
            }

            body = Result(false, "Unknown request " + request.HttpMethod + " " + path + ".");
            return (int)HttpStatusCode.NotFound;
        }

        /// <summary>
        /// The client id must match, then either the token itself or, when a signature comes with it, the signature.
        /// </summary>
        private bool IsAuthorized(Dictionary<string, string> query)
        {
            if (!query.TryGetValue("clientID", out var clientId) || clientId != m_clientId)
            {
                return false;
            }

            query.TryGetValue("token", out var token);
            if (query.TryGetValue("signature", out var signature))
            {
                return IsSigned(token, signature);
            }
            return token == m_token;
        }

        /// <summary>
        /// The token is "nonce:now", now in milliseconds since 1970 and the nonce now less the square of the
        /// sum of the character codes of now's digits. The signature is the SHA-256 of "SECRET;nonce:now"
        /// (ASCII) as lowercase hex, then Base64 of that text (UTF-8), upper-cased.
        /// </summary>
        private bool IsSigned(string token, string signature)
        {
            var parts = token?.Split(':');
            if (parts == null || parts.Length != 2 ||
                !long.TryParse(parts[0], out var nonce) || !long.TryParse(parts[1], out var now))
            {
                return false;
            }

            long cs = parts[1].Sum(c => (long)c);
            if (nonce != now - cs * cs)
            {
                return false;
            }

            using (var sha256 = SHA256.Create())
            {
                var digest = sha256.ComputeHash(Encoding.ASCII.GetBytes(m_token + ";" + token));
                var hex = string.Concat(digest.Select(b => b.ToString("x2")));
                return Convert.ToBase64String(Encoding.UTF8.GetBytes(hex)).ToUpperInvariant() == signature;
            }
        }

        /// <summary>
        /// Parsed from the raw URL: the client does not escape its values, and a '+' in a signature must stay a '+'.
        /// </summary>
        private static Dictionary<string, string> ParseQuery(string rawUrl)
        {
            var query = new Dictionary<string, string>();
            var start = rawUrl.IndexOf('?');
            if (start < 0)
            {
                return query;
            }

            foreach (var pair in rawUrl.Substring(start + 1).Split('&'))
            {
                var equals = pair.IndexOf('=');
                if (equals > 0)
                {
                    query[pair.Substring(0, equals)] = Uri.UnescapeDataString(pair.Substring(equals + 1));
                }
            }
            return query;
        }

        private static string Result(bool success, string error)
        {
            return new JObject { ["success"] = success, ["error"] = error }.ToString(Formatting.None);
        }

        private static bool Is(string action, string name)
        {
            return string.Equals(action, name, StringComparison.OrdinalIgnoreCase);
        }
    }
}
