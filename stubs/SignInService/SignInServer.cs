// Stand-in for the platform's web SDK sign-in (the platform is the host, so it is not rebuilt): on
// 127.0.0.1, GET /WebSdk/SignIn with a Basic Authorization header answers 200 and the user's claims
// as a JSON object ("sub": the user's guid, "name", "exp": expiry in Unix seconds, one hour on) when
// the user name and password are among the users it was given, else 401.
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace SignInService
{
    public sealed class SignInServer : IDisposable
    {
        private readonly HttpListener m_listener = new HttpListener();
        private readonly Dictionary<string, Tuple<string, Guid>> m_users = new Dictionary<string, Tuple<string, Guid>>();

        /// <summary>
        /// Raised with one line for each request served.
        /// </summary>
        public event EventHandler<string> Request;

        public SignInServer(int port)
        {
            m_listener.Prefixes.Add($"http://127.0.0.1:{port}/WebSdk/");
        }

        public void AddUser(string name, string password, Guid userGuid)
        {
            m_users[name] = Tuple.Create(password, userGuid);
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

                var body = SignIn(context.Request.Headers["Authorization"], out var user);
                var status = body == null ? 401 : context.Request.Url.AbsolutePath == "/WebSdk/SignIn" ? 200 : 404;
                Request?.Invoke(this, $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} user '{user}' -> {status}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(status == 200 ? body : string.Empty);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        /// <summary>
        /// The claims as JSON, or null when the header names no known user with that password.
        /// </summary>
        private string SignIn(string authorization, out string user)
        {
            user = string.Empty;
            const string basic = "Basic ";
            if (authorization == null || !authorization.StartsWith(basic, StringComparison.OrdinalIgnoreCase))
                return null;

            string credentials;
            try
            {
                credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(basic.Length).Trim()));
            }
            catch (FormatException)
            {
                return null;
            }

            var colon = credentials.IndexOf(':');
            if (colon < 0)
                return null;

            user = credentials.Substring(0, colon);
            if (!m_users.TryGetValue(user, out var entry) || entry.Item1 != credentials.Substring(colon + 1))
                return null;

            return JsonConvert.SerializeObject(new Dictionary<string, object>
            {
                ["sub"] = entry.Item2,
                ["name"] = user,
                ["exp"] = DateTimeOffset.UtcNow.AddHours(1).ToUnixTimeSeconds()
            });
        }
    }
}
