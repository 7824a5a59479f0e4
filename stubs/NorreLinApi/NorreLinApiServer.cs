// Loopback replacement of the remote NorreLin parking API (the two GET actions the plug-in calls),
// with Basic authentication, answering from a transactions file in the shapes of the plug-in's Entities:
// { "ParkingTransactionList": [ ... ], "ParkingMeterTransactionList": [ ... ] }.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorreLinApi
{
    public sealed class NorreLinApiServer : IDisposable
    {
        private const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        private const int ValidParkingCode = 200;
        private const int NoValidParkingCode = 404;

        private readonly HttpListener m_listener = new HttpListener();
        private readonly string m_authorization;
        private readonly string m_transactionsFile;

        /// <summary>
        /// Raised with one line for each request served.
        /// </summary>
        public event EventHandler<string> Request;

        public NorreLinApiServer(int port, string username, string password, string transactionsFile)
        {
            m_listener.Prefixes.Add($"http://127.0.0.1:{port}/");
            m_authorization = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes($"{username}:{password}"));
            m_transactionsFile = transactionsFile;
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

                var status = Serve(context.Request, out var body);
                Request?.Invoke(this, $"{context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {status}");
                context.Response.StatusCode = status;
                context.Response.ContentType = "application/json";
                var bytes = Encoding.UTF8.GetBytes(body);
                context.Response.ContentLength64 = bytes.Length;
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private int Serve(HttpListenerRequest request, out string body)
        {
            body = string.Empty;
            if (request.Headers["Authorization"] != m_authorization)
            {
                return (int)HttpStatusCode.Unauthorized;
            }

            var query = request.QueryString;
            var path = request.Url.AbsolutePath.TrimEnd('/');
            try
            {
                if (request.HttpMethod == "GET" && Is(path, "/externalservices/Reports/GetParkingTransactions"))
                {
                    body = GetParkingTransactions(query["ZoneName"], ParseDate(query["startDateTime"]), ParseDate(query["EndDateTime"]));
                    return (int)HttpStatusCode.OK;
                }

                if (request.HttpMethod == "GET" && Is(path, "/v2/ParkingTag/EnforcerQuery/ValidateParking"))
                {
                    body = ValidateParking(query["ZoneName"], query["vehicleRego"], DateTime.Now);
                    return (int)HttpStatusCode.OK;
                }
            }
            catch (FormatException e)
            {
                body = Answer((int)HttpStatusCode.BadRequest, e.Message).ToString(Formatting.None);
                return (int)HttpStatusCode.BadRequest;
            }
            catch (Exception e)
            {
                body = Answer((int)HttpStatusCode.InternalServerError, e.Message).ToString(Formatting.None);
                return (int)HttpStatusCode.InternalServerError;
            }

            return (int)HttpStatusCode.NotFound;
        }

        /// <summary>
        /// The transactions of the zone made from start up to (not including) end.
        /// </summary>
        private string GetParkingTransactions(string zone, DateTime start, DateTime end)
        {
            var data = JObject.Parse(File.ReadAllText(m_transactionsFile));
            bool InWindow(JToken t) => (DateTime)t["TransactionDateTime"] >= start && (DateTime)t["TransactionDateTime"] < end;

            var answer = Answer(ValidParkingCode, "OK");
            answer["ParkingTransactionList"] = new JArray(List(data, "ParkingTransactionList")
                .Where(t => (string)t["ZoneName"] == zone && InWindow(t)));
            answer["ParkingMeterTransactionList"] = new JArray(List(data, "ParkingMeterTransactionList")
                .Where(t => (string)t["Zone"] == zone && InWindow(t)));
            return answer.ToString(Formatting.None);
        }

        /// <summary>
        /// StatusCode 200 when the plate has a transaction in the zone that runs at the given time.
        /// </summary>
        private string ValidateParking(string zone, string plate, DateTime now)
        {
            var data = JObject.Parse(File.ReadAllText(m_transactionsFile));
            var valid = List(data, "ParkingTransactionList").Any(t => (string)t["ZoneName"] == zone &&
                    (string)t["LicencePlate"] == plate && (DateTime)t["StartTime"] <= now && now < (DateTime)t["EndTime"])
                || List(data, "ParkingMeterTransactionList").Any(t => (string)t["Zone"] == zone &&
                    (string)t["LicencePlate"] == plate && (DateTime)t["TransactionDateTime"] <= now && now < (DateTime)t["TransactionExpiryDateTime"]);

            return (valid ? Answer(ValidParkingCode, "Valid parking") : Answer(NoValidParkingCode, "No valid parking"))
                .ToString(Formatting.None);
        }

        private static JObject Answer(int statusCode, string message)
        {
            return new JObject
            {
                ["GeneratedIn"] = DateTime.Now.ToString(DateTimeFormat, CultureInfo.InvariantCulture),
                ["Message"] = message,
                ["ScreenMessage"] = message,
                ["ServiceCode"] = 0,
                ["StatusCode"] = statusCode
            };
        }

        private static JToken[] List(JObject data, string name)
        {
            return (data[name] as JArray)?.ToArray() ?? new JToken[0];
        }

        private static DateTime ParseDate(string value)
        {
            if (value == null)
            {
                throw new FormatException("Missing date.");
            }

            return DateTime.ParseExact(value, DateTimeFormat, CultureInfo.InvariantCulture);
        }

        private static bool Is(string path, string action)
        {
            return string.Equals(path, action, StringComparison.OrdinalIgnoreCase);
        }
    }
}
