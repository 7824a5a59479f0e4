/*
 * Keeps a set of running push data sources in step with the plugin configuration and reports their
 * startup health as a plugin state entry. Each call to UpdateConfiguration does four things in
 * turn. It shuts down sources whose Guid is gone from the configuration, restarts sources whose
 * configuration compares unequal, and starts new enabled ones. It then replaces the shared
 * Guid-keyed dictionary with the surviving set, and the startup results of the sources it now
 * holds are folded into one warning, OK or no-sources entry.
 */
namespace Lantedor.ITS.DMS.Server.Managers {
    using Composition;
    using Lantedor.ITS.DMS.Common;
    using Lantedor.ITS.DMS.Server.Comms.DataSources.Push;
    using Lantedor.ITS.DMS.Server.Contracts;
    using Lantedor.Sdk;
    using Lantedor.Sdk.Diagnostics.Logging.Core;
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Configuration;

    public class DataSourceManager : IDataSourceManager, IDisposable
    {
        #region Member Declarations

        private readonly IEngine _engine;
        private readonly object _lock = new object();
        private readonly Logger _logger = Logger.CreateClassLogger(typeof(DataSourceManager));
        /// <summary>
        /// Current sources keyed by their config Guid; rebuilt on each configuration update and
        /// read by the state report and by Dispose.
        /// </summary>
        private readonly ConcurrentDictionary<Guid, PushDataSource> _pushDataSources = new ConcurrentDictionary<Guid, PushDataSource>();

        #endregion //Member Declarations

        #region Constructor

        public DataSourceManager(IEngine engine)
        {
            _engine = engine;
        }

        #endregion //Constructor

        #region Public Members

        /// <summary>
        /// Shuts down every source held at this moment and empties the dictionary, so a later
        /// update finds no existing sources to reuse.
        /// </summary>
        public void Dispose()
        {
            foreach (var source in _pushDataSources.Values)
            {
                source.Shutdown();
            }

            _pushDataSources.Clear();
        }

        public void UpdateConfiguration(PluginConfiguration pluginConfig)
        {
            // Any exception raised while applying the configuration is logged here and not
            // rethrown to the caller.
            try
            {
                ManagePushDataSources(pluginConfig.SimpleTextDataSources);
            }
            catch (Exception ex)
            {
                _logger.TraceError(ex, "Error managing data sources.");
            }
        }

        #endregion //Public Members

        #region Private Members

        #region Push Data Sources

        /// <summary>
        /// A failure gives a warning entry whose details are the collected messages. Otherwise the
        /// entry reports OK when at least one source is held, and no push data sources when the
        /// dictionary is empty. Because it reads the dictionary count, it must run after the
        /// dictionary has been rebuilt.
        /// </summary>
        private Sdk.Plugin.PluginStateEntry CheckFailurePluginStateEntry(bool failure, System.Text.StringBuilder errMsg)
        {
            Sdk.Plugin.PluginStateEntry pluginDataSourceInitState;

            if (failure)
            {
                pluginDataSourceInitState = new Sdk.Plugin.PluginStateEntry(Server.Properties.Resources.STE_PLUGIN_STATE_CONTEXT_PUSH_DATA_SOURCES, Server.Properties.Resources.STE_MESSAGE_PUSH_DATA_SOURCE_INIT_FAILED2)
                {
                    Details = errMsg.ToString(),
                    IsWarning = true
                };
            }
            else if (_pushDataSources.Count > 0)
            {
                pluginDataSourceInitState = new Sdk.Plugin.PluginStateEntry(Server.Properties.Resources.STE_PLUGIN_STATE_CONTEXT_PUSH_DATA_SOURCES, Server.Properties.Resources.STE_MESSAGE_PUSH_DATA_SOURCE_INIT_OK)
                {
                    Details = string.Empty,
                    IsWarning = false
                };
            }
            else
            {
                pluginDataSourceInitState = new Sdk.Plugin.PluginStateEntry(Server.Properties.Resources.STE_PLUGIN_STATE_CONTEXT_PUSH_DATA_SOURCES, Server.Properties.Resources.STE_MESSAGE_NO_PUSH_DATA_SOURCES)
                {
                    Details = string.Empty,
                    IsWarning = false
                };
            }

            return pluginDataSourceInitState;
        }

        /// <summary>
        /// Shuts down sources whose Guid no longer appears in the new list but leaves them in the
        /// dictionary. They drop out when ManagePushDataSources clears and refills it, since
        /// UpdateDataSources returns only Guids taken from the list.
        /// </summary>
        private void CheckForRemovals(List<Common.DataSources.SimpleTextDataSourceConfig> pushDataSources)
        {
            //check for removals
            var dataSourceGuids = new HashSet<Guid>();
            // Repeated Guids in the list collapse into one set entry.
            pushDataSources.ForEach(x => dataSourceGuids.Add(x.Guid));

            foreach (var pushDataSource in _pushDataSources.Values)
            {
                if (!dataSourceGuids.Contains(pushDataSource.Config.Guid))
                {
                    _logger.TraceDebug($"Removing push data source {pushDataSource.Config.DataSourceName}");
                    pushDataSource.Shutdown();
                }
            }
        }

        private PushDataSource CreatePushDataSource(Common.DataSources.PushDataSourceConfig config)
        {
            // The factory returns null for a configuration it cannot build. That case is logged
            // and turned into a ConfigurationException, which UpdateDataSources catches, so that
            // source is left out of the result.
            var results = PushDataSourceFactory.Create(config, _engine);

            if (results != null)
            {
                return results;
            }

            var errMsg = $"Push data source of input {config.GetType()} is not currently supported.";
            _logger.TraceError(errMsg);
            throw new ConfigurationException(errMsg);
        }

        private void ManagePushDataSources(List<Common.DataSources.SimpleTextDataSourceConfig> pushDataSources)
        {
            _logger.TraceDebug("Managing push data sources.");

            CheckForRemovals(pushDataSources);

            // UpdateDataSources looks up existing sources in the old dictionary to decide what to
            // keep, so the dictionary is cleared only after the new set is built. The state report
            // runs last so it sees the new set.
            var activeDataSources = UpdateDataSources(pushDataSources);

            _pushDataSources.Clear();
            //add or replace
            foreach (var pushDataSource in activeDataSources)
            {
                // Keys in the new set are unique and the dictionary was just emptied, so each call
                // here adds; the update delegate would only keep an existing value.
                _pushDataSources.AddOrUpdate(pushDataSource.Key, pushDataSource.Value, (key, oldvalue) => { return oldvalue; });
            }

            SetPushDataSourcesPluginState();
        }

        private void SetPushDataSourcesPluginState()
        {
            // Marks failure when any enabled source has not started OK, and collects one "name :
            // message" piece per such source. Each piece uses the source's own startup error text,
            // or a generic failure message when that text is blank. For example, enabled sources A
            // with message "timeout" and B with "port in use" give "A : timeout, B : port in use".
            lock (_lock)
            {
                var pmState = IoC.GetInstance<IPluginStateHelper>();

                // Without a registered state helper there is nowhere to report, so nothing is
                // done.
                if (pmState == null) return;

                bool failure = false;
                var errMsg = new System.Text.StringBuilder();

                foreach (var dataSource in _pushDataSources.Values)
                {
                    // Disabled sources and sources that started OK are not counted as failures.
                    if (!dataSource.Enabled || dataSource.StartupOk) continue;

                    failure = true;

                    if (!string.IsNullOrWhiteSpace(dataSource.StartupErrorMsg))
                    {
                        if (errMsg.Length > 0)
                        {
                            errMsg.Append(", ");
                        }
                        errMsg.Append($"{dataSource.GetName()} : {dataSource.StartupErrorMsg}");
                    }
                    else
                    {
                        errMsg.Append($"{dataSource.GetName()} : {Server.Properties.Resources.STE_MESSAGE_DATA_SOURCE_INIT_FAILED}");
                    }
                }

                var pluginDataSourceInitState = CheckFailurePluginStateEntry(failure, errMsg);

                pmState.ModifyPluginState(pluginDataSourceInitState);
            }
        }

        /// <summary>
        /// An unchanged existing source is reused as is. A changed one is shut down and, like a new
        /// Guid, recreated if its config is enabled. A disabled config with no kept instance
        /// produces no entry.
        /// </summary>
        private ConcurrentDictionary<Guid, PushDataSource> UpdateDataSources(List<Common.DataSources.SimpleTextDataSourceConfig> pushDataSources)
        {
            var results = new ConcurrentDictionary<Guid, PushDataSource>();

            //process pushDataSources
            foreach (var config in pushDataSources)
            {
                //check for modified sources
                if (_pushDataSources.TryGetValue(config.Guid, out PushDataSource dataSource) && dataSource.Config.CompareTo(config) != 0)
                {
                    _logger.TraceDebug($"Push data source {dataSource.Config.DataSourceName} configuration changed. Shutting down.");
                    try
                    {
                        //shutdown and remove
                        dataSource.Shutdown();
                    }
                    catch (Exception e)
                    {
                        _logger.TraceError(e, $"Error managing push data source '{config.DataSourceName}'");
                    }
                    finally
                    {
                        // Clearing the reference sends the changed source down the creation path
                        // below, or drops it if the new config is disabled.
                        dataSource = null;
                    }
                }

                //new or modified
                if (dataSource == null)
                {
                    //do not create disabled sources
                    if (!config.Enabled) continue;

                    _logger.TraceDebug($"Creating new push data source {config.DataSourceName}.");
                    try
                    {
                        dataSource = CreatePushDataSource(config);
                        dataSource.Enable(); //must do before startup
                        dataSource.Startup();
                    }
                    catch (Exception e)
                    {
                        // If creation throws, the reference stays null and the source is left out.
                        // If Enable or Startup throws after creation, the created instance is
                        // still added below.
                        _logger.TraceError(e, $"Error managing push data source '{config.DataSourceName}'");
                    }
                }

                if (dataSource != null)
                {
                    // TryAdd keeps the first instance when the list repeats a Guid.
                    results.TryAdd(config.Guid, dataSource);
                }
            }

            return results;
        }

        #endregion //Push Data Sources

        #endregion //Private Members
    }
}
