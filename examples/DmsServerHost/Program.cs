using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using Lantedor.Sdk.Queries;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace DmsServerHost
{
    /// <summary>
    /// Starts the DMS server plug-in as the platform does, in a role configured from a file, prints
    /// the state entries the plug-in reports, then answers lines "RequestTypeName {json data}" from
    /// standard input: each request goes through the engine's request manager to the plug-in and
    /// its response is printed as JSON. A line "CustomQuery {json query}" hands the plug-in a report
    /// query instead and prints what it sends back.
    /// </summary>
    internal static class Program
    {
        private const string Usage = "Usage: DmsServerHost CONFIGURATION_FILE [DATABASE_CONNECTION_STRING]";
        private const string PluginAssemblyName = "Lantedor.ITS.DMS.Server";
        private static readonly object s_outputLock = new object();

        private static int Main(string[] args)
        {
            if (args.Length < 1 || args.Length > 2)
            {
                Console.WriteLine(Usage);
                return 1;
            }

            var configuration = File.ReadAllText(args[0]);
            var connectionString = args.Length > 1 ? args[1] : ConfigurationManager.AppSettings["DmsDatabaseConnectionString"];

            using (var host = new PlatformHost(Assembly.Load(PluginAssemblyName)))
            {
                host.Plugin.PluginStateChanged += (sender, entry) => Print("State: " + entry);
                host.Start(configuration, connectionString);
                Print($"Plug-in {host.Descriptor.Name} started in role {host.Role.Guid}");

                string line;
                while ((line = Console.ReadLine()) != null)
                {
                    line = line.Trim();
                    if (line.Length == 0 || line.StartsWith("#"))
                        continue;

                    var space = line.IndexOf(' ');
                    var name = space < 0 ? line : line.Substring(0, space);
                    var json = space < 0 ? "{}" : line.Substring(space + 1);
                    Print("> " + line);
                    Print(Answer(host, name, json));
                }
            }

            return 0;
        }

        private static string Answer(PlatformHost host, string name, string json)
        {
            try
            {
                if (name == nameof(CustomQuery))
                {
                    return JsonConvert.SerializeObject(host.Query(JsonConvert.DeserializeObject<CustomQuery>(json)), new StringEnumConverter());
                }

                return host.Send(host.CreateRequest(name, json)).ToString(Formatting.None);
            }
            catch (Exception ex)
            {
                return JsonConvert.SerializeObject(new { Exception = ex.GetType().FullName, ex.Message });
            }
        }

        private static void Print(string text)
        {
            lock (s_outputLock)
            {
                Console.WriteLine(text);
            }
        }
    }
}
