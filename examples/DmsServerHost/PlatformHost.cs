using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.EventsArgs;
using Lantedor.Sdk.Plugin;
using Lantedor.Sdk.Plugin.Interfaces;
using Lantedor.Sdk.Queries;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DmsServerHost
{
    /// <summary>
    /// The platform's part in running a server plug-in, over the SDK stand-in: it creates the engine,
    /// finds the plug-in class in its assembly by its PluginProperty attribute, creates the plug-in's
    /// role with its configuration, loads the plug-in, hands its database on and starts it; then it
    /// carries requests to the role and hands the plug-in the report queries it supports. The host
    /// example and the tests start the plug-in through it.
    /// </summary>
    public sealed class PlatformHost : IDisposable
    {
        private readonly Assembly m_pluginAssembly;
        private int m_lastQueryId;

        public PlatformHost(Assembly pluginAssembly)
        {
            m_pluginAssembly = pluginAssembly;
            var pluginType = pluginAssembly.GetExportedTypes().Single(t => typeof(Plugin).IsAssignableFrom(t) && t.GetCustomAttribute<PluginPropertyAttribute>() != null);
            Descriptor = (PluginDescriptor)Activator.CreateInstance(pluginType.GetCustomAttribute<PluginPropertyAttribute>().DescriptorType);
            Plugin = (Plugin)Activator.CreateInstance(pluginType);
        }

        public Engine Engine { get; } = new Engine();

        public PluginDescriptor Descriptor { get; }

        public Plugin Plugin { get; }

        /// <summary>
        /// Null until Start.
        /// </summary>
        public Role Role { get; private set; }

        /// <summary>
        /// configuration is the role's specific configuration, as text the plug-in reads; the
        /// database named by connectionString is handed on once the plug-in has loaded (none when
        /// it is empty).
        /// </summary>
        public void Start(string configuration, string connectionString)
        {
            Role = new Role(Descriptor.Name, RoleType.Plugin, Descriptor.PluginGuid) { SpecificConfiguration = configuration };
            Engine.AddEntity(Role);
            Plugin.Load(Engine, Role.Guid);
            if (Plugin is IPluginDatabaseSupport database && !string.IsNullOrEmpty(connectionString))
            {
                database.DatabaseManager.SetDatabaseInformation(connectionString);
            }

            Plugin.Start();
        }

        /// <summary>
        /// A request of the contract named typeName (from the plug-in's assembly or the ones it
        /// references), with its Data, or the request itself when it has none, read from json.
        /// </summary>
        public object CreateRequest(string typeName, string json)
        {
            var types = new[] { m_pluginAssembly }
                .Concat(m_pluginAssembly.GetReferencedAssemblies().Select(Load).Where(a => a != null && !a.GlobalAssemblyCache))
                .SelectMany(ExportedTypes)
                .Where(t => t.Name == typeName && t.IsClass && !t.IsAbstract)
                .ToList();
            if (types.Count != 1)
            {
                throw new ArgumentException(types.Count == 0 ? $"No request type is named {typeName}." : $"Several request types are named {typeName}.");
            }

            var data = types[0].GetProperty("Data");
            if (data == null)
            {
                return JsonConvert.DeserializeObject(json, types[0]);
            }

            var request = Activator.CreateInstance(types[0]);
            data.SetValue(request, JsonConvert.DeserializeObject(json, data.PropertyType));
            return request;
        }

        /// <summary>
        /// Null for an assembly that does not load here, such as WPF's under Mono.
        /// </summary>
        private static Assembly Load(AssemblyName name)
        {
            try
            {
                return Assembly.Load(name);
            }
            catch (IOException)
            {
                return null;
            }
        }

        /// <summary>
        /// The types of the assembly that load here: those deriving from WPF types do not under Mono.
        /// </summary>
        private static IEnumerable<Type> ExportedTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetExportedTypes();
            }
            catch (ReflectionTypeLoadException ex)
            {
                return ex.Types.Where(t => t != null && t.IsPublic);
            }
        }

        /// <summary>
        /// Sends the request to the plug-in's role through the engine's request manager and returns
        /// the response as the request manager carries it; throws what the handler threw.
        /// </summary>
        public JToken Send(object request)
        {
            var requestManager = Engine.RequestManager;
            return requestManager.EndSendRequest<JToken>(requestManager.BeginSendRequest(Role.Guid, request, null, null));
        }

        /// <summary>
        /// Hands the plug-in a custom report query if it supports the report, as the platform does,
        /// and gathers the results it sends back until it completes the query.
        /// </summary>
        public QueryAnswer Query(CustomQuery query)
        {
            if (!Plugin.SupportedQueries.Contains(ReportQueryType.Custom) || !Plugin.SupportedCustomReports.Contains(query.CustomReportId))
            {
                throw new NotSupportedException($"The plug-in does not answer the report {query.CustomReportId}.");
            }

            var messageId = Interlocked.Increment(ref m_lastQueryId);
            var answer = new QueryAnswer();
            using (var completed = new ManualResetEventSlim())
            {
                Action<int, ReportQueryResults> onResult = (id, results) =>
                {
                    if (id == messageId)
                        answer.Results.Add(results);
                };
                Action<int, bool, ReportError, string> onCompleted = (id, success, error, details) =>
                {
                    if (id != messageId)
                        return;
                    answer.Success = success;
                    answer.Error = error;
                    answer.ErrorDetails = details;
                    completed.Set();
                };
                Engine.ReportManager.QueryResultSent += onResult;
                Engine.ReportManager.QueryCompleted += onCompleted;
                try
                {
                    Plugin.ReceiveQuery(new ReportQueryReceivedEventArgs(messageId, Engine.LoggedUser.Guid, query));
                    if (!completed.Wait(TimeSpan.FromSeconds(30)))
                    {
                        throw new TimeoutException($"The plug-in did not complete the query {messageId}.");
                    }
                }
                finally
                {
                    Engine.ReportManager.QueryResultSent -= onResult;
                    Engine.ReportManager.QueryCompleted -= onCompleted;
                }
            }

            return answer;
        }

        public void Dispose()
        {
            Plugin.Dispose();
        }
    }

    /// <summary>
    /// What a plug-in sent back for a report query: its batches of results and how it completed.
    /// </summary>
    public class QueryAnswer
    {
        public List<ReportQueryResults> Results { get; } = new List<ReportQueryResults>();

        public bool Success { get; set; }

        public ReportError Error { get; set; }

        public string ErrorDetails { get; set; }
    }
}
