/*
 * Hosts the DMS (dynamic message sign) logic inside the Lantedor SDK plugin lifecycle.
 * OnPluginLoaded initialises the IoC container, resolves the managers, loads the role's specific
 * configuration, hooks engine events and request handlers, and then starts three thread-pool
 * timers: sign polling, schedule checks and periodic message checks. Most request handlers follow
 * one pattern: look up the DMS by id in m_entityManager.EntityDictionary, optionally reject signs
 * that are offline and not in maintenance, call the sign, and turn exceptions into error
 * responses, user messages and command-failure events. Configuration is reloaded whenever the
 * plugin role is invalidated by a non-local update while online. Dispose undoes the load steps and
 * stops the timers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Runtime.Caching;
using System.Threading;
using System.Threading.Tasks;
using DMSComms;
using ITSCommon.Communication.Status;
using ITSCommon.Serialization;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Communication;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.CustomEvents;
using Lantedor.ITS.DMS.Common.Dms;
using static Lantedor.ITS.DMS.Common.SimpleText;
using Lantedor.ITS.DMS.Persistence;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.Helpers;
using Lantedor.ITS.DMS.Server.Properties;
using Lantedor.ITS.DMS.Server.RestApi;
using Lantedor.ITS.DMS.Server.RestApi.ExternalControl;
using Lantedor.ITS.DMS.Server.Reports;
using Lantedor.ITS.DMS.Server.Util;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.EventsArgs;
using Lantedor.Sdk.Plugin;
using Lantedor.Sdk.Plugin.Interfaces;
using Lantedor.Sdk.Queries;
using Lantedor.Sdk.WeakEventManagers;
using Newtonsoft.Json;

namespace Lantedor.ITS.DMS.Server
{
	/// <summary>
	///     Plugin class that handles interactions between the Lantedor Sdk and the DMS plugin
	/// </summary>
	[PluginProperty(typeof(DmsPluginDescriptor))]
	public sealed partial class DMSPlugin : Plugin, IPluginDatabaseSupport
	{
		/// <summary>
		/// Identity passed to EvaluateQueueNow when CheckScheduledMessages selects or deselects a
		/// message, so schedule-driven queue evaluations are attributed to a fixed "System
		/// Schedule" user with an empty Guid instead of an operator.
		/// </summary>
		private static readonly UserInfo SystemScheduleUser = new UserInfo
		{
			Guid = Guid.Empty,
			Name = "System Schedule"
		};

		/// <summary>
		/// Created in OnPluginLoaded and disposed in Dispose, like the two timers below. Because
		/// these are System.Threading.Timer instances, callbacks run on thread-pool threads and a
		/// slow tick can overlap the next one.
		/// </summary>
		private Timer m_pollingTimer;
		/// <summary>
		/// Drives CheckScheduledMessages: the first run is 10 s after load, then every 10 s.
		/// </summary>
		private Timer m_scheduleTimer;
		/// <summary>
		/// Drives CheckCurrentMessages: the first run is 15 s after load, then every 2 s.
		/// </summary>
		private Timer m_msgCheckTimer;

		/// <summary>
		/// Non-null only while the REST API is running. StartupRestApi creates it, and StopRestApi
		/// disposes it and sets it back to null.
		/// </summary>
		private RestApi.RestApi m_restApi;

		/// <summary>
		/// Replaced by a new object on every LoadPluginConfig and pushed into the managers from
		/// there. Handlers read IsDirectModeAllowed from it. It stays null until the first load
		/// succeeds.
		/// </summary>
		private PluginConfiguration m_pluginConfiguration;

		/// <summary>
		/// This and the manager fields below are filled from the IoC container in
		/// InitializeDependencies. They are null until OnPluginLoaded has run that step.
		/// </summary>
		private IDbManager m_dbManager;

	    private IEntityManager m_entityManager;

		private IFontManager m_fontManager;

		private IParkingZoneManager m_parkingZoneManager;

		private ITravelTimesManager m_travelTimeManager;

		private IInstrumentedAreaManager m_instrumentedAreaManager;

		private ICustomEventsManager m_customEventsManager;

		private IPhraseManager m_phraseManager;

		private IAlarmManager m_alarmManager;

		private IExternalControlManager m_externalControlManager;

		private ISimpleTextManager m_simpleTextPlaceholderManager;

		private IDataSourceManager m_dataSourceManager;

		/// <summary>
		/// Optional periodic logger over m_pollingQueue. ConfigurePolling disposes and recreates it
		/// on each configuration load, and leaves it null when queue logging is disabled.
		/// </summary>
		private PeriodicObjectLogger m_pollingQueueLogger;

		/// <summary>
		/// Shared work queue for sign polls. PollSign enqueues DmsPollAction items and
		/// CheckCurrentMessages hands the queue to each sign. ConfigurePolling sets MaxInProgress
		/// on this same instance, so queued work survives reloads.
		/// </summary>
		private IActionQueue m_pollingQueue = new ActionQueue(TimeSpan.FromMilliseconds(500));

		/// <summary>
		/// File version of the plugin assembly, set by InitializeVersionNumber. It stays null if
		/// reading the version fails, and is returned unchanged by the version request handler.
		/// </summary>
		private string m_version;

	    /// <summary>
	    /// Set at the end of Dispose so a second Dispose call returns immediately.
	    /// </summary>
	    private bool m_isDisposed;

	    /// <summary>
	    /// Holds cancelled report queries under the key "MessageId-QueryId". OnQueryCancelled adds
	    /// entries with a two-minute absolute expiry.
	    /// </summary>
	    private readonly MemoryCache m_cancelledQueriesCache;
	    
        /// <summary>
        /// Subscriptions that Dispose must release. SubscribeEvents adds the Rx subscription for
        /// role invalidation here.
        /// </summary>
        private readonly List<IDisposable> m_disposables = new List<IDisposable>();

        /// <inheritdoc />
        public override List<EventType> SupportedEventSubscription { get; } =
			new List<EventType> {EventType.CustomEvent};
	    
        
        /// <summary>
        /// Resolved once as a property initializer when the plugin object is constructed, which
        /// happens before OnPluginLoaded calls IoC.InitializeWithEngineAndPluginGuid.
        /// </summary>
        public DatabaseManager DatabaseManager { get; } = IoC.GetInstance<DatabaseManager>();

        /// <inheritdoc />
		public override List<ReportQueryType> SupportedQueries
		{
			get
			{
				// A new list is built on each read. Only Custom is declared, which is why
				// OnQueryReceived handles CustomQuery instances alone.
				return new List<ReportQueryType>
				{
					ReportQueryType.Custom
				};
			}
		}
		
		/// <inheritdoc />
		[Obsolete("Deprecated by Lantedor SDK")]
		public override bool ReceiveAllCustomQueries
		{
			get { return true; }
		}

		/// <inheritdoc />
		public override List<Guid> SupportedCustomReports
		{
			get
			{
				// These are the two report ids that OnQueryReceived dispatches. Any other custom
				// report id gets no response from this class.
				return new List<Guid>
				{
					Constants.FindPluginQueryGuid,
				    Constants.DmsMessageHistoryReportType
			    };
			}
		}

		/// <inheritdoc />
		public DMSPlugin()
		{
		    // Installed in the constructor so dependent assemblies next to the plugin DLL can be
		    // found as soon as they are first needed. The handler is attached to the whole
		    // AppDomain, not just this plugin.
		    AppDomain.CurrentDomain.AssemblyResolve += OnCurrentDomainAssemblyResolve;
			// Sets the ITSCommon serializer process-wide. LoadPluginConfig's Deserialize and
			// Serialize calls on the role configuration rely on it being JSON.
			SerializationHelper.SerializerType = SerializerType.JsonSerializer;
		    // A named MemoryCache owned by this plugin instance, rather than MemoryCache.Default,
		    // so cancelled-query keys do not mix with other cache users.
		    m_cancelledQueriesCache = new MemoryCache("CancelledQueries");
		}
        
		/// <inheritdoc />
		protected override void OnPluginLoaded()
		{
		    // Measures load time for the final log line. It is stopped before the timers are
		    // created, so timer setup is not counted.
		    var stopwatch = new Stopwatch();
		    stopwatch.Start();
            // Must come first. InitializeDependencies resolves every manager from this container,
            // and ModifyPluginState is passed in so other components can report plugin state.
            IoC.InitializeWithEngineAndPluginGuid(Engine, new PluginInfo(PluginGuid), this, ModifyPluginState);
			// Initialize dependencies
			InitializeVersionNumber();
			// Must run before LoadPluginConfig. That method pushes the configuration into
			// m_entityManager and the other managers, and would otherwise fail on null fields; the
			// failure would only be logged by its catch.
			InitializeDependencies();
			LoadPluginConfig();
			// Reports "loaded" even when LoadPluginConfig caught and logged an error, because that
			// method does not rethrow.
			ModifyPluginState(new PluginStateEntry("Load", "DMS Plugin Loaded Successfully"));
			Logger.TraceDebug("DMS Plugin Loaded successfully");
			
			// Subscribed only after the managers exist, because the handler uses
			// m_simpleTextPlaceholderManager.
			Engine.EventReceived += OnEngineEventReceived;
			RegisterRequestHandlers();
			// From here on, remote edits to the plugin role trigger LoadPluginConfig again.
			SubscribeEvents();
		    stopwatch.Stop();
			// Update signs every 15 seconds
			m_pollingTimer = new Timer(PollSigns, null, TimeSpan.FromSeconds(2), TimeSpan.FromSeconds(15));
			m_scheduleTimer = new Timer(CheckScheduledMessages, null, TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
			// This is the fastest timer. Each tick asks every sign to run its periodic message
			// check against the shared polling queue.
			m_msgCheckTimer = new Timer(CheckCurrentMessages, null, TimeSpan.FromSeconds(15), TimeSpan.FromSeconds(2));
		    Logger.TraceInformation("Plugin loaded successfully in {0}ms!",stopwatch.ElapsedMilliseconds);
		}

		private void StopRestApi()
		{
			// Safe to call when the API is not running: it does nothing when the field is already
			// null.
			if (m_restApi != null)
			{
				m_restApi.Dispose();
				m_restApi = null;
			}
		}

		private void StartupRestApi()
		{
			// Does nothing when the API is already running. A reload that keeps RestApiEnabled
			// true keeps the existing instance, which holds the configuration object it was built
			// with rather than the newly loaded one.
			if (m_restApi == null)
			{
				// The REST API exposes two endpoints: the sign inventory and the current sign
				// state.
				var apiEndpoints = new List<RestApiEndpoint>
				{
					new InventoryEndpoint(),
					new CurrentStateEndpoint()
				};

				m_restApi = new RestApi.RestApi(Engine, m_pluginConfiguration, apiEndpoints);
				Logger.TraceInformation("REST API configured successfully");
			}
		}
        
	    /// <summary>
	    /// Wraps the engine's EntitiesInvalidated event as an observable. The cast of Engine to
	    /// INotifyEntityInvalidated happens when Subscribe attaches the handler, so an engine
	    /// without that interface throws here. Each event that passes
	    /// IsPluginConfigurationInvalidated reloads the configuration on the thread that raised the
	    /// event.
	    /// </summary>
	    private void SubscribeEvents()
	    {
            // Listen for updates to plugin configuration
            m_disposables.Add(Observable
                .FromEventPattern<EntitiesInvalidatedEventArgs>(evt => ((INotifyEntityInvalidated)Engine).EntitiesInvalidated += evt, evt => ((INotifyEntityInvalidated)Engine).EntitiesInvalidated -= evt)
                .Select(x => x.EventArgs)
                .Where(IsPluginConfigurationInvalidated)
                .Subscribe(x =>
                {
                    LoadPluginConfig();
                })
            );
        }

		/// <inheritdoc />
		protected override void OnPluginStart()
		{
			// Runs the start-up fetches in order: parking zones and permits, then instrumented
			// areas, then custom event subscriptions. The running state is reported after all
			// three complete.
			m_parkingZoneManager.FetchParkingZonesAndPermits();
			m_instrumentedAreaManager.FetchInstrumentedAreas();
			m_customEventsManager.SubscribeEvents();
			ModifyPluginState(new PluginStateEntry("Plugin Start", "Plugin has started"){IsWarning = false});
		}

        /// <summary>
        ///     Handles raw events received from Lantedor Sdk
        /// </summary>
        private void OnEngineEventReceived(object sender, EventReceivedEventArgs e)
		{
			// Only custom events with the simple-text id are handled; every other event is
			// ignored.
			if (e.EventType == EventType.CustomEvent)
			{
				var eventData = (CustomEventReceivedEventArgs)e;
				if (eventData.CustomEventId == Constants.DMSSimpleTextCustomEventId) // Simple Text Message Received
				{
					Logger.TraceDebug("Caught custom event: " + eventData.CustomEventId + ": " + eventData.Message);
					// Uses the SDK's own SerializationHelper, fully qualified to keep it apart
					// from the ITSCommon SerializationHelper imported above, to parse the event
					// message into a simple-text payload.
					var payload = Lantedor.Sdk.Entities.Utilities.SerializationHelper.DeserializeFromString<DmsSimpleTextEventPayload>(eventData.Message);
					// When the payload is null, the simple-text dictionary is left unchanged and
					// only an error is logged.
					if (payload != null)
					{
						m_simpleTextPlaceholderManager.UpdateSimpleTextDictionary(payload);
						Logger.TraceDebug("DmsSimpleTextEvent Payload: GUID= " + payload.Guid + " Value= " + payload.SimpleTextValue);
					}
					else
					{
						Logger.TraceError("DmsMessagePlaceHolderEvent Payload is null.");
					}
				}
			}
		}

		/// <summary>
		/// A valid sign is queued for polling only when NeedsPoll says so; the queue, not this
		/// method, performs the poll. An invalid sign is never polled. Its entity is set to Error
		/// on every 15 s cycle for as long as the configuration stays invalid.
		/// </summary>
		private void PollSign(DMS sign)
		{
			if (sign.IsValid)
			{
				if (sign.NeedsPoll())
				{
					m_pollingQueue.Enqueue(new DmsPollAction(sign, null));
				}
			}
			else
			{
				Logger.TraceWarning(string.Format("Found sign {0} with invalid configuration.", sign));
				// When the entity is missing or is not a CustomEntity, the warning is the only
				// effect.
				var entity = Engine.GetEntity(sign.Id) as CustomEntity;
				if (entity != null)
				{
					// The state change goes through Engine.QueueUpdate rather than being applied
					// directly on this timer thread.
					Engine.QueueUpdate(() =>
					{
						DMS.UpdateEntityState(entity, State.Error, "Check sign configuration.");
					});
				}
			}
		}

		/// <summary>
		///     Polls the sign for status.
		/// </summary>
		private void PollSigns(object state)
		{
			// Runs on the 15 s timer and iterates the live dictionary of DMS objects held by the
			// entity manager.
			Logger.TraceDebug(string.Format("Starting poll for {0} signs.", m_entityManager.EntityDictionary.Count));
			foreach (var sign in m_entityManager.EntityDictionary.Values)
			{
				// Each sign is handed to its own Task, so this loop does not wait for any PollSign
				// call. The "Completed poll" line below therefore means the tasks were started,
				// not that polls finished. Concurrency against the signs is bounded by the polling
				// queue's MaxInProgress.
				Task.Run(() => { PollSign(sign); });
			}
		    Logger.TraceDebug(string.Format("Completed poll for {0} signs.", m_entityManager.EntityDictionary.Count));
        }

	    /// <summary>
		///     Check scheduled messages every xx seconds.
		/// </summary>
		private void CheckScheduledMessages(object state)
		{
			// For every sign and each of its scheduled messages: when the schedule covers the
			// current time and the message is not selected, it is activated; when the schedule
			// does not cover it and the message is selected, it is deactivated. For example, with
			// a schedule covering 08:00–17:00, the tick at about 08:00:05 selects the message,
			// later ticks do nothing, and the tick at about 17:00:05 deselects it.
			foreach (var sign in m_entityManager.EntityDictionary.Values)
			{
				// The try/catch is per sign, so an exception on one sign is logged and the loop
				// goes on to the next.
				try
				{
					var entity = Engine.GetEntity(sign.Id) as CustomEntity;
					if (entity == null)
					{
						Logger.TraceWarning("Skipping scheduled message check for sign.  Unable to find entity: " + sign.Id);
						continue;
					}
					foreach (var schedMsg in sign.Configuration.ScheduledMessages)
					{
						// Find the schedule entity
						var schedule = Engine.GetEntity(schedMsg.ScheduleID) as Schedule;
						// Schedule ids that resolve to nothing, or to a non-Schedule entity, are
						// skipped without a log entry.
						if (schedule == null)
						{
							continue;
						}

						// Uses local DateTime.Now, taken again for each scheduled message.
						if (schedule.IsTimeCovered(DateTime.Now))
						{
							if (!sign.Library.IsMessageSelected(schedMsg.LibraryMsgID))
							{
								Logger.TraceInformation("Sign " + entity.Name + " Schedule activating message: " + schedMsg.LibraryMsgID);
								// The queue is re-evaluated and a config-changed event raised only
								// when ActivateMessage reports a change. A tick that finds nothing
								// to change therefore costs no sign traffic.
								if (sign.Library.ActivateMessage(schedMsg.LibraryMsgID, true))
								{
									sign.EvaluateQueueNow(SystemScheduleUser, false);
									m_customEventsManager.RaiseConfigChangedEvent(sign.Id, sign.GetInfo());
								}
							}
						}
						else //Schedule not in range, make sure message is not selected
						{
							if (sign.Library.IsMessageSelected(schedMsg.LibraryMsgID))
							{
								Logger.TraceInformation("Sign " + entity.Name + " Schedule deactivating message: " + schedMsg.LibraryMsgID);
								// This is the mirror of the activation branch: passing false
								// deselects the message, and follow-up work again happens only
								// when the library reports a change.
								if (sign.Library.ActivateMessage(schedMsg.LibraryMsgID, false))
								{
									sign.EvaluateQueueNow(SystemScheduleUser, false);
									m_customEventsManager.RaiseConfigChangedEvent(sign.Id, sign.GetInfo());
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					Logger.TraceError(string.Format("Error during scheduled message check for sign {0}: {1}", sign.Id, ex.Message), ex);
				}
			}
		}

		private void CheckCurrentMessages(object state)
		{
			// Unlike CheckScheduledMessages, this loop has no per-sign try/catch, so an exception
			// from one sign ends the pass for the remaining signs on that tick.
			foreach (var sign in m_entityManager.EntityDictionary.Values)
			{
				sign.PerformPeriodicMessageCheck(m_pollingQueue);
			}
		}

		/// <inheritdoc />
		protected override void OnQueryReceived(ReportQueryReceivedEventArgs args)
		{
			try
			{
				// A null args or a non-custom query yields null here, so nothing is sent.
				var customQuery = args?.Query as CustomQuery;
				if (customQuery != null)
				{
					//This Guid is desinged to search for DMS plugin to import them into Config Tool's general search window.
					if (customQuery.CustomReportId == Constants.FindPluginQueryGuid)
					{
						FindPluginQueryReceived(args);
					}
                    
					if (customQuery.CustomReportId == Constants.DmsMessageHistoryReportType)
					{
						DmsMessageHistoryReport(args, customQuery);
					}

				}
			}
			catch (Exception ex)
			{
				// Any exception from a report handler that was not handled inside it is turned
				// into a failed completion carrying the exception text.
				Engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, PluginGuid, false, ReportError.Failure, ex.ToString());
			}
		}
	    /// <inheritdoc />
	    protected override void OnQueryCancelled(ReportQueryCancelledEventArgs args)
	    {
	        if (args == null)
                return;
	        // Example: MessageId 12 and QueryId 3 give the key "12-3".
	        var key = $"{args.MessageId}-{args.QueryId}";
            
	        Logger.TraceDebug("Added new entry in canceled cache, Key:" + key);

            var cacheItemPolicy = new CacheItemPolicy
	        {
	            AbsoluteExpiration = DateTimeOffset.Now.AddMinutes(2)
	        };

	        // MemoryCache.Add does not replace an existing entry. A repeated cancellation of the
	        // same query keeps the first entry and its original expiry.
	        m_cancelledQueriesCache.Add(key, args, cacheItemPolicy);

            // Count() here is the LINQ extension over the cache, so it enumerates the entries.
            Logger.TraceDebug($"Args added to cache. Cache Count: {m_cancelledQueriesCache.Count()}");
        }

        /// <summary>
        ///     Set default values and subscribe to event
        /// </summary>
        private void InitializeDependencies()
		{
			// Each manager is resolved from the container set up in OnPluginLoaded. The order is
			// only significant for the travel-time manager, which is initialised straight after it
			// is resolved and before the custom events, phrase, alarm, external control, simple
			// text and data source managers are resolved.
			m_dbManager = IoC.GetInstance<IDbManager>();
			m_fontManager = IoC.GetInstance<IFontManager>();
			m_entityManager = IoC.GetInstance<IEntityManager>();
			m_parkingZoneManager = IoC.GetInstance<IParkingZoneManager>();
			m_travelTimeManager = IoC.GetInstance<ITravelTimesManager>();
			m_instrumentedAreaManager = IoC.GetInstance<IInstrumentedAreaManager>();
			m_travelTimeManager.Initialize();
			m_customEventsManager = IoC.GetInstance<ICustomEventsManager>();
			m_phraseManager = IoC.GetInstance<IPhraseManager>();
			m_alarmManager = IoC.GetInstance<IAlarmManager>();
			m_externalControlManager = IoC.GetInstance<IExternalControlManager>();
			m_simpleTextPlaceholderManager = IoC.GetInstance<ISimpleTextManager>();
			m_dataSourceManager = IoC.GetInstance<IDataSourceManager>();
		}

		/// <summary>
		/// Logs the query parameters, lets MessageHistoryReport build and send the result data, and
		/// then sends a successful completion. If RunReportData throws, the completion here is
		/// skipped and OnQueryReceived's catch sends a failed one instead.
		/// </summary>
		private void DmsMessageHistoryReport(ReportQueryReceivedEventArgs args, CustomQuery customQuery)
		{
			Logger.TraceDebug("We recieved the DmsMessageHistroy Query!!");
		    // Joins the entity ids for logging only. Ids g1 and g2 give "g1, g2, ", and an empty
		    // entity list gives "".
		    var entities = customQuery.QueryEntities.Aggregate("", (current, i) => current + $"{i}, ");
		    Logger.TraceDebug($"Max: {customQuery.MaximumResultCount} Time: {customQuery.TimeRange.DateTime}   Entities: {entities}");
		    MessageHistoryReport.RunReportData(Engine,PluginGuid, m_dbManager, args, customQuery);
            Engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, PluginGuid, true, ReportError.NoError, string.Empty);
	    }

		/// <summary>
		///     Respond to query of specific configuration manger report type: A find all plug-ins in configuration manage was done
		/// </summary>
		private void FindPluginQueryReceived(ReportQueryReceivedEventArgs args)
		{
			//create output dataset
			try
			{
				Logger.TraceDebug("Find plugin query received");
				// The answer is a single table with one PluginID column and one row holding this
				// plugin's Guid, which the configuration tool's search uses to find the plugin.
				var result = new DataSet();

				DataTable table = result.Tables.Add();

				table.Columns.Add("PluginID", typeof(Guid));
				table.Rows.Add(PluginGuid);

				// The result is sent first, then the completion. Errors are handled here, so
				// OnQueryReceived's catch is not reached for this query.
				Engine.ReportManager.SendQueryResult(args.MessageId, new ReportQueryResults
				{
					ResultSource = PluginGuid,
					QuerySource = args.QuerySource,
					ReportQueryType = ReportQueryType.Custom,
					Results = result,
					Error = new QueryResultError { ErrorType = ErrorType.NoError },
					Succeeded = true
				});
				Engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, PluginGuid, true, ReportError.NoError, string.Empty);
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Find Plugin Query Received: Exception occured.");
				Engine.ReportManager.SendQueryCompleted(args.MessageId, args.QuerySource, PluginGuid, false, ReportError.Failure, ex.ToString());
			}
		}

		/// <summary>
		///     Loads the plugin specific config from PluginGuid
		///     Should be called in the OnLoad plugin method
		/// </summary>
		private void LoadPluginConfig()
		{
			// Rebuilds the configuration and applies it everywhere, in this order: read the role,
			// apply the direct-control file, push the configuration to the managers, start or stop
			// REST, and configure polling. An exception at any step is logged and the remaining
			// steps are skipped. The managers and polling can then be left with a mix of old and
			// new settings. If the role is missing on the first load, m_pluginConfiguration stays
			// null.
			Logger.TraceDebug("Loading plugin configuration...");
			try
			{
				var role = Engine.GetEntity(PluginGuid) as Role;
				if (role == null)
				{
					// Caught by the method's own catch below. A missing role therefore produces a
					// log entry, not a failed load.
					throw new InvalidOperationException("Unable to find the plugin role");
				}
				
				if (!string.IsNullOrEmpty(role.SpecificConfiguration))
				{
					// Deserialized with the ITSCommon helper that the constructor switched to
					// JSON.
					m_pluginConfiguration = SerializationHelper.Deserialize<PluginConfiguration>(role.SpecificConfiguration);
				}
				else
				{
					Logger.TraceWarning("Unable to get Plugin Specific Configuration.  Using default config.");
					m_pluginConfiguration = PluginConfiguration.GetDefaultConfiguration(Engine);
					// Writes the serialized defaults back into the role entity's
					// SpecificConfiguration, so the role holds a value that later loads can read.
					role.SpecificConfiguration = SerializationHelper.Serialize(m_pluginConfiguration);
				}

				// Must run after m_pluginConfiguration is assigned and before the managers receive
				// it. It may change IsDirectModeAllowed, and the managers should see that value.
				SetupDirectControlFromConfig();

				m_entityManager.UpdateConfiguration(m_pluginConfiguration);
				m_alarmManager.UpdateConfiguration(m_pluginConfiguration);
				m_externalControlManager.UpdateConfiguration(m_pluginConfiguration);
				m_simpleTextPlaceholderManager.UpdateConfiguration(m_pluginConfiguration);
				m_dataSourceManager.UpdateConfiguration(m_pluginConfiguration);
				m_parkingZoneManager.UpdateFreeFlowParking(m_pluginConfiguration);
				
				// Toggles the REST API on every reload; both branches do nothing when it is
				// already in the wanted state.
				if (m_pluginConfiguration.RestApiEnabled)
				{
					StartupRestApi();
				}
				else
				{
					StopRestApi();
				}

				ConfigurePolling(m_pluginConfiguration);
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, string.Format("Error loading plugin config: {0}", ex));
			}
		}

		private void ConfigurePolling(PluginConfiguration config)
		{
			// Changes the concurrency limit on the existing queue in place, so work already queued
			// is kept.
			m_pollingQueue.MaxInProgress = config.PollingMaxInProgress;
			// The old logger is always disposed, and a new one is created only when logging is
			// enabled, using the interval from the new configuration.
			m_pollingQueueLogger?.Dispose();
			m_pollingQueueLogger = null;
			if (config.IsPollingQueueLoggingEnabled)
			{
				m_pollingQueueLogger = new PeriodicObjectLogger(m_pollingQueue, "DMS polling:", config.PollingQueueLoggingInterval);
			}
		}
        
		/// <summary>
		///     Read DMS config file, and
		///     enable/disable direct control from that config
		/// </summary>
		private void SetupDirectControlFromConfig()
		{
			// The file is looked up next to the executing assembly. When it is missing, or
			// ReadConfig returns null, IsDirectModeAllowed keeps the value from the role
			// configuration. Otherwise the file's IsDirectControlAllowed overrides it.
			var configFile = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "/DmsControl.gconfig";
			if (!File.Exists(configFile))
			{
				Logger.TraceInformation("DMS Direct control config not found.  Default will be used.");
			}
			else
			{
				Logger.TraceDebug("DMS Direct control loading from file " + configFile);

				var config = DmsControlConfigHelper.ReadConfig(configFile);
				if (config != null)
				{
					m_pluginConfiguration.IsDirectModeAllowed = config.IsDirectControlAllowed;
				}
			}

			// The log line reflects the final value after any override from the file.
			if (m_pluginConfiguration.IsDirectModeAllowed)
			{
				Logger.TraceInformation("DMS Direct control is allowed");
			}
			else
			{
				Logger.TraceInformation("DMS Direct control is not allowed");
			}
		}

		/// <summary>
		/// Prefers the engine entity's Name. When there is no entity it falls back to the DMS
		/// configuration's Location. It returns an empty string when neither exists, and
		/// OnUpdateSignLibraryRequestReceived uses that empty string to decide on an error
		/// response.
		/// </summary>
		private string ResolveSignName(Guid signId)
		{
			var name = string.Empty;
			var entity = Engine.GetEntity(signId);
			if (entity != null)
			{
				name = entity.Name;
			}
			else
			{
				DMS theSign;
				if (m_entityManager.EntityDictionary.TryGetValue(signId, out theSign))
				{
					// get the DMS address
					name = theSign.Configuration.Location;
				}
			}

			return name;
		}

		/* 
		 * RESPONSE HANDLERS
		 */

		private Pong OnPingRequest(Ping arg)
		{
			var dbStatus = m_dbManager.GetDbStatus();
			// Only DbStatus.Error produces an error pong. Ready and any other status, such as one
			// still connecting, answer success.
			switch (dbStatus)
			{
				case DbStatus.Ready:
					return Pong.CreateSuccess();

				case DbStatus.Error:
					return Pong.CreateError("Error occured while connecting to database.");

				default:
					return Pong.CreateSuccess();
			}
		}

		private GetPluginVersionResponse OnGetPluginVersionRequestReceived(GetPluginVersionRequest arg)
		{
			try
			{
				// Version is m_version as is, which is null when InitializeVersionNumber could not
				// read the file version.
				var response = new GetPluginVersionResponseData()
				{
					Version = m_version
				};

				return GetPluginVersionResponse.CreateSuccess(response);
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Error handling GetPluginVersion request.");
				return GetPluginVersionResponse.CreateError(ex);
			}
		}

		private CreateDmsResponse OnCreateDmsRequestReceived(CreateDmsRequest req)
		{
			try
			{
				Logger.TraceDebug("Received request to create new DMS.");

				// Resolves the entity manager from the container on each call instead of using
				// m_entityManager, and answers with an error when the container returns null.
				var entityManager = IoC.GetInstance<IEntityManager>();
				if (entityManager == null)
				{
					return CreateDmsResponse.CreateError("Error adding DMS entity. Could not find entity manager.");
				}

				string errString;
				// New signs are created in Direct mode when the configuration allows direct
				// control, and in External mode otherwise.
				var mode = m_pluginConfiguration.IsDirectModeAllowed ? ControlMode.Direct : ControlMode.External;
				var guid = entityManager.CreateDms(req.Data.DmsName, req.Data.User, req.Data.ParentAreaGuid,
												   req.Data.Model, mode, out errString);

				// Guid.Empty is the failure signal from CreateDms; errString then carries the
				// reason.
				return guid != Guid.Empty
						   ? CreateDmsResponse.CreateSuccess(
							   new CreateDmsResponseData
							   {
								   EntityGuid = guid
							   })
						   : CreateDmsResponse.CreateError(errString);
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Error adding DMS to system.");
				return CreateDmsResponse.CreateError(ex);
			}
		}

		private DeleteDmsResponse OnDeleteDmsRequestReceived(DeleteDmsRequest req)
		{
			try
			{
				Logger.TraceDebug("Received request to delete a DMS.");

				var entityManager = IoC.GetInstance<IEntityManager>();
				if (entityManager == null)
				{
					return DeleteDmsResponse.CreateError("Failure deleting DMS entity. Could not locate entity manager.");
				}

				string errString;
				// DeleteDms reports success as a bool and puts its reason in errString on failure.
				var result = entityManager.DeleteDms(req.Data.DmsGuid, req.Data.User, out errString);
				return result
						   ? DeleteDmsResponse.CreateSuccess(new DeleteDmsResponseData())
						   : DeleteDmsResponse.CreateError(errString);
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Error removing DMS entity.");
				return DeleteDmsResponse.CreateError(ex);
			}
		}

		private AddMessageToSignLibraryResponse OnAddMessageToSignLibraryRequestReceived(AddMessageToSignLibraryRequest req)
		{
			DMS dms;
			// An unknown sign id returns an error before anything is changed.
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				return AddMessageToSignLibraryResponse.CreateError(String.Format("Cannot find DMS with id {0}", req.Data.SignId));
			}

			try
			{
				// Adds the message, re-evaluates the sign's queue, and broadcasts the new library,
				// so clients see the message even when the category filter step below fails.
				dms.AddLibraryMessage(req.Data.Message);
				dms.EvaluateQueueNow(req.Data.User, false);
			    m_customEventsManager.RaiseUpdateSignLibraryEvent(dms.Id, dms.Library.GetMessages(), req.Data.User.Guid);
				if (!string.IsNullOrEmpty(req.Data.Message.Category))
				{
					var catFilters = dms.GetInfo().CategoryFilters.ToList();
					// Category comparison ignores case. With an existing filter "Traffic", a
					// message in category "traffic" adds nothing, while one in "Weather" adds a
					// new filter for this sign.
					if (catFilters.FirstOrDefault(x => x.Category.ToLowerInvariant() == req.Data.Message.Category.ToLowerInvariant()) == null)
					{
						catFilters.Add(new CategoryFilter { Category = req.Data.Message.Category, DmsGuid = dms.Id });
						m_entityManager.UpdateDmsCategoryFilters(dms.Id, catFilters); 
					}
				}
				return AddMessageToSignLibraryResponse.CreateSuccess();
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, string.Format("Error adding library message to sign {0}", dms.Id));
				return AddMessageToSignLibraryResponse.CreateError("Error adding library message: " + ex.Message);
			}

		}

		private DeleteMessageFromSignLibraryResponse OnDeleteMessageFromSignLibraryRequestReceived(DeleteMessageFromSignLibraryRequest req)
		{
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				return DeleteMessageFromSignLibraryResponse.CreateError(String.Format("Cannot find DMS with id {0}", req.Data.SignId));
			}

			try
			{
				// Checking first lets an unknown message id produce a specific error instead of
				// whatever DeleteLibraryMessage would do with it.
				if (dms.Library.GetMessage(req.Data.MessageId) == null)
				{
					return DeleteMessageFromSignLibraryResponse.CreateError(String.Format("Cannot find library message with id {0}", req.Data.MessageId));
				}
				dms.DeleteLibraryMessage(req.Data.MessageId);
				dms.EvaluateQueueNow(req.Data.User, false);
                m_customEventsManager.RaiseUpdateSignLibraryEvent(dms.Id, dms.Library.GetMessages(), req.Data.User.Guid);
                return DeleteMessageFromSignLibraryResponse.CreateSuccess();
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, string.Format("Error deleting library message from sign {0}, message id = {1}", dms.Id, req.Data.MessageId));
				return DeleteMessageFromSignLibraryResponse.CreateError("Error deleting library message: " + ex.Message);
			}
		}

		/// <summary>
		///     Add a message to the shared library
		/// </summary>
		/// <param name="req">The <see cref="AddMessageToSharedLibraryRequest" /></param>
		private AddMessageToSharedLibraryResponse OnAddMessageToSharedLibraryRequestReceived(AddMessageToSharedLibraryRequest req)
		{
			//Have to create a new DMSLibraryMsg because we don't know the DbId value
			var msg = new DMSLibraryMsg
			{
				DbId = -1,
				Activated = false,
				Category = req.Data.Message.Category,
				Id = Guid.NewGuid(),
				Msg = req.Data.Message.Msg,
				Name = req.Data.Message.Name,
				ParentMsgGuid = Guid.Empty,
				Priority = req.Data.Message.Priority,
				Rank = req.Data.Message.Rank,
				Selected = false,
				Tags = new List<DMSTag>(req.Data.Message.Tags)
			};

			// A negative return from AddSharedLibraryMsg means the insert failed; the localized
			// resource text is returned as the error.
			if (m_dbManager.AddSharedLibraryMsg(msg) < 0)
			{
				return AddMessageToSharedLibraryResponse.CreateError(Lantedor.ITS.DMS.Common.Properties.Resources.STE_MESSAGE_ERROR_ADDING_MSG_TO_DB);
			}
			// After a successful insert, the unchanged configuration is pushed to the entity
			// manager again, the same step OnUpdateSharedLibraryRequest takes after changing the
			// shared library.
			m_entityManager.UpdateConfiguration(m_pluginConfiguration);
			return AddMessageToSharedLibraryResponse.CreateSuccess();
		}

		/// <summary>
		///     Selects the library message to display on a sign
		/// </summary>
		/// <param name="req">The <see cref="UpdateSignLibraryRequest" /></param>
		private UpdateSignLibraryResponse OnUpdateSignLibraryRequestReceived(UpdateSignLibraryRequest req)
		{
			// The name is resolved before anything else because the response depends on it, not on
			// whether the DMS exists.
			string signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				// Replaces the sign's library with the request's messages and re-evaluates the
				// queue, passing true where most other handlers pass false.
				dms.UpdateLibrary(req.Data.Messages, false);
				dms.EvaluateQueueNow(req.Data.User, true);
			}
		    // Raised even when no DMS was found. A sign with an engine entity but no DMS object
		    // therefore gets the event and a success response without any library change.
		    m_customEventsManager.RaiseUpdateSignLibraryEvent(req.Data.SignId, req.Data.Messages, req.Data.User.Guid);
            if (!string.IsNullOrWhiteSpace(signName))
			{
				return UpdateSignLibraryResponse.CreateSuccess();
			}
			return UpdateSignLibraryResponse.CreateError(string.Format("Could not obtain sign name for sign id {0}", req.Data.SignId));
		}

		/// <summary>
		/// Adding a font has no online or maintenance check, unlike the graphics and brightness
		/// handlers. Failures are logged, raised as a command-failure event and returned, but the
		/// user gets no ActionManager message.
		/// </summary>
		private AddFontToSignResponse OnAddFontToSignRequestReceived(AddFontToSignRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);

			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnAddFontToSignRequestReceived",
					req.Data.SignId);
				return AddFontToSignResponse.CreateError(errorMsg);
			}

			try
			{
				dms.AddFont(req.Data.Index, req.Data.FontGuid);
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to add font to sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return AddFontToSignResponse.CreateError(msg2);
			}

			return AddFontToSignResponse.CreateSuccess(new AddFontToSignResponseData());
		}

		/// <summary>
		/// This mirrors OnAddFontToSignRequestReceived, with the font removed by its index on the
		/// sign.
		/// </summary>
		private DeleteFontFromSignResponse OnDeleteFontFromSignRequestReceived(DeleteFontFromSignRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnDeleteFontFromSignRequestReceived",
					req.Data.SignId);
				return DeleteFontFromSignResponse.CreateError(errorMsg);
			}
			try
			{
				dms.DeleteFont(req.Data.FontIndex);
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to delete font from sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return DeleteFontFromSignResponse.CreateError(msg2);
			}
			return DeleteFontFromSignResponse.CreateSuccess(new DeleteFontFromSignResponseData());
		}

		/// <summary>
		///     Sends message to DMS after checking index
		/// </summary>
		/// <param name="req">SetMessageRequest</param>
		/// <returns>SetMessageResponse</returns>
		private SetMessageResponse OnSetMessageRequestReceived(SetMessageRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnSetMessageRequestReceived",
					req.Data.SignId);

				return SetMessageResponse.CreateError(errorMsg);
			}

			try
			{
				var msg = req.Data.Msg;
				// A missing message or message body activates the sign's test message, then falls
				// through to the success response at the end of the method.
				if (msg == null || msg.Msg == null)
				{
					// If service msg is empty, activate the sign's test message
					dms.ActivateTestMessage(req.Data.User);
				}
				else
				{
					// Commit message to sign
					if (dms.Library.UpdateMessage(msg))
					{
						// Library msg is currently active, send to sign...
						if (dms.IsOnline)
						{
							Logger.TraceDebug(string.Format("Setting message on sign {0} due to library updates", dms));
							dms.EvaluateQueueNow(req.Data.User, true);
						}
                        m_customEventsManager.RaiseUpdateSignLibraryEvent(dms.Id, dms.Library.GetMessages(), req.Data.User.Guid);
                    }
                    else
					{
						Logger.TraceDebug(string.Format("Setting message on sign {0}", dms));
						dms.SetMessage(msg, req.Data.User);
					}
                    // Status is read straight after the call, so it reflects whatever the sign
                    // object holds at that moment.
                    return SetMessageResponse.CreateSuccess(
						new SetMessageResponseData
						{
							Status = dms.Status
						});
				}
			}
			catch (Exception ex)
			{
				// On failure the requesting user gets a short message through ActionManager, the
				// log gets the detailed text, and a command-failure event is raised for the sign.
				var msg1 = "Unable to set message on sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return SetMessageResponse.CreateError(ex);
			}
			
			return SetMessageResponse.CreateSuccess(new SetMessageResponseData { Status = dms.Status });
		}

		private BlankSignResponse OnBlankSignReceived(BlankSignRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnBlankSignReceived",
					req.Data.SignId);
				return BlankSignResponse.CreateError(errorMsg);
			}

			// An offline sign may still be blanked when it is in maintenance mode; any other
			// offline sign is refused before anything is sent to it.
			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance)
			{
				return BlankSignResponse.CreateError("OnBlankSignReceived - Sign " + signName + " is offline and not in maintenance");
			}

			try
			{
				Logger.TraceDebug(string.Format("Setting message on sign {0}", dms));
				dms.BlankSign(req.Data.User);
				return BlankSignResponse.CreateSuccess(new BlankSignResponseData {Status = dms.Status});
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to blank sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return BlankSignResponse.CreateError(ex);
			}
		}

		private PollSignResponse OnPollSignReceived(PollSignRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnPollSignReceived",
					req.Data.SignId);
				return PollSignResponse.CreateError(errorMsg);
			}

			// Polling is also allowed for offline signs in passive mode, which blank, reset and
			// the graphics commands do not allow.
			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance && dms.Status.Mode != DMSMode.Passive)
			{
				return PollSignResponse.CreateError("OnPollSignReceived - Sign " + signName + " is offline and not in maintenance");
			}

			try
			{
				Logger.TraceDebug("Polling sign " + signName);
				// Status in the response is read right after PollNowAsync returns, so it may not
				// include the result of this poll.
				dms.PollNowAsync(req.Data.User);
				return PollSignResponse.CreateSuccess(new PollSignResponseData {Status = dms.Status});
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to poll sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return PollSignResponse.CreateError(ex);
			}
		}

		private ResetSignResponse OnResetSignReceived(ResetSignRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnResetSignReceived",
					req.Data.SignId);
				return ResetSignResponse.CreateError(errorMsg);
			}

			// Uses the same rule as blanking: an offline sign is accepted only while in
			// maintenance mode.
			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance)
			{
				return ResetSignResponse.CreateError("OnResetSignReceived - Sign " + signName + " is offline and not in maintenance");
			}

			try
			{
				Logger.TraceDebug("Resetting sign " + signName);
				dms.ResetSign();
				return ResetSignResponse.CreateSuccess(new ResetSignResponseData {Status = dms.Status});
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to reset sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return ResetSignResponse.CreateError(ex);
			}
		}

		private UpdateDmsPhrasesResponse OnUpdateDmsPhrasesReceived(UpdateDmsPhrasesRequest req)
		{
			// UpdatePhrases reports failure as false rather than by throwing, so this handler has
			// no try/catch.
			if (m_phraseManager.UpdatePhrases(req.Data))
			{
				Logger.TraceDebug("Update Dms Phrases was a success");
				return UpdateDmsPhrasesResponse.CreateSuccess(new UpdateDmsPhrasesResponseData());
			}
			Logger.TraceError("Could not update Dms Phrases");
			return UpdateDmsPhrasesResponse.CreateError("Could not update Dms Phrases");
		}

		private GetDmsPhrasesResponse OnGetDmsPhrasesReceived(GetDmsPhrasesRequest req)
		{
			try
			{
				return GetDmsPhrasesResponse.CreateSuccess(new GetDmsPhrasesResponseData
				{
					Phrases = m_phraseManager.GetPhrases(req.Data.Type),
					Type = req.Data.Type
				});
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Unable to retrieve the DmsPhrases");
				return GetDmsPhrasesResponse.CreateError(ex);
			}
		}

		private CheckBlackListResponse CheckBlackList(CheckBlackListRequest req)
		{
			try
			{
				// The response echoes the checked message along with the flag, so the caller can
				// match the answer to its request.
				var containsBlackListedPhrase = m_phraseManager.CheckBlackList(req.Data.Message);

				return CheckBlackListResponse.CreateSuccess(new CheckBlackListResponseData
				{
					Message = req.Data.Message,
					ContainsBlackListedPhrase = containsBlackListedPhrase
				});
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Unable to check the black listed phrases.");
				return CheckBlackListResponse.CreateError(ex);
			}
		}


		private SetDefaultFontResponse OnSetDefaultFont(SetDefaultFontRequest req)
		{
			try
			{
				// The role is looked up only to require that it exists; the default font itself is
				// stored by the font manager.
				var role = Engine.GetEntity(PluginGuid) as Role;
				if (role == null)
				{
					throw new InvalidOperationException("Unable to find the plugin role");
				}

				var font = m_fontManager.GetFont(req.Data.FontID);
				if (font == null)
				{
					throw new InvalidOperationException(string.Format("Unable to find font with ID '{0}'", req.Data.FontID));
				}

				// Both the font object and its id are passed. An unknown id is rejected above with
				// an InvalidOperationException that becomes an error response.
				m_fontManager.SetDefaultFont(font, req.Data.FontID);
				return SetDefaultFontResponse.CreateSuccess(new SetDefaultFontResponseData());
			}
			catch (Exception ex)
			{
				Logger.TraceError("Unable to set the default font: " + ex.Message);

				return SetDefaultFontResponse.CreateError(ex);
			}
		}

		private GetDefaultFontResponse OnGetDefaultFont(GetDefaultFontRequest req)
		{
			try
			{
				// Returns the default font and its Guid together, as two separate calls to the
				// font manager.
				return GetDefaultFontResponse.CreateSuccess(new GetDefaultFontResponseData
				{
					DefaultFont = m_fontManager.DefaultFont(),
					DefaultFontGuid = m_fontManager.DefaultFontGuid()
				});
			}
			catch (Exception ex)
			{
				Logger.TraceError("Unable to retrieve the default font.");

				return GetDefaultFontResponse.CreateError(ex);
			}
		}


		/// <summary>
		///     Changes the sign's mode
		/// </summary>
		/// <param name="sign">The sign</param>
		/// <param name="mode">The new mode</param>
		/// <param name="user">The user requesting the mode change</param>
		private static void ChangeSignMode(DMS sign, DMSMode mode, UserInfo user)
		{
			// Asking for the mode the sign already has does nothing, including the maintenance
			// user change.
			if (sign.Status.Mode == mode)
			{
				return;
			}

			switch (mode)
			{
				case DMSMode.Maintenance:
					sign.PutInMaintMode(user);
					break;
				case DMSMode.Online:
					sign.PutOnline();
					break;
				case DMSMode.Offline:
					sign.TakeOffline(user);
					break;
				case DMSMode.Passive:
					sign.EnterPassiveMode();
					break;
				default:
					// An unlisted mode throws ArgumentOutOfRangeException, which
					// OnSetModeRequestReceived handles in its general catch.
					throw new ArgumentOutOfRangeException("mode");
			}
		}

		private SetModeResponse OnSetModeRequestReceived(SetModeRequest req)
		{
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnSetModeRequestReceived",
					req.Data.SignId);

				return SetModeResponse.CreateError(errorMsg);
			}
			try
			{
				// When direct control is disabled, a direct-controlled sign may only be taken
				// offline. For example, a request for Maintenance on such a sign throws here and
				// is reported like any other failure.
				if (!m_pluginConfiguration.IsDirectModeAllowed && dms.IsDirectControlled && req.Data.Mode != DMSMode.Offline)
				{
					throw new Exception("Direct mode signs can only be put offline while direct control is disabled.");
				}

				ChangeSignMode(dms, req.Data.Mode, req.Data.User);

				return SetModeResponse.CreateSuccess();
			}
			catch (WarningException ex)
			{
				var response = ex.Message;
				Logger.TraceError(ex, ex.Message);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, response);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, response);
				return SetModeResponse.CreateError(ex);
			}
			catch (Exception ex)
			{
				var signName = ResolveSignName(req.Data.SignId);
				var msg1 = "Unable to change the mode of sign '" + signName + "': " + ex.Message;
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);

				// Communication failures get a fixed user-facing text about being unable to reach
				// the sign, replacing the exception message.
				if (ex is DMSCommsException)
				{
					msg1 = "Unable to change the mode of sign '" + signName + "': Unable to communicate with the sign.";
				}

				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return SetModeResponse.CreateError(ex);
			}
			finally
			{
				// Runs after success or failure, so the engine entity shows the sign's actual mode
				// either way. The early return for an unknown sign is outside the try, so it skips
				// this.
				UpdateDmsRunningState(dms);
			}
		}

		private GetDMSConfigurationResponse OnGetDmsRequestReceived(GetDMSConfigurationRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"GetDMSConfiguration - Sign ID {0} does not exist",
					req.Data.SignId);

				return GetDMSConfigurationResponse.CreateError(errorMsg);
			}
			try
			{
				Logger.TraceDebug("Getting configuration of sign " + dms);
				var dmsInfo = dms.GetInfo();
				// The configuration's own name is replaced with the resolved entity name or
				// location.
				dmsInfo.Name = signName;

				if (dmsInfo.Font == null)
				{
					// A sign without its own font reports the plugin's default font.
					dmsInfo.Font = m_fontManager.DefaultFont();
				}

				return GetDMSConfigurationResponse.CreateSuccess(new GetDMSConfigurationResponseData { DMS = dmsInfo });
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Error getting configuration of the sign: " + ex.Message);

				return GetDMSConfigurationResponse.CreateError(ex);
			}
		}

		private GetSignDisplayInfoResponse OnGetSignDisplayInfoRequestReceived(GetSignDisplayInfoRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"Sign {0} does not exist",
					req.Data.SignId);

				return GetSignDisplayInfoResponse.CreateError(errorMsg);
			}
			try
			{
				Logger.TraceDebug("Getting display info of sign " + dms);

				return GetSignDisplayInfoResponse.CreateSuccess(new GetSignDisplayInfoResponseData { DisplayInfo = dms.GetDisplayInfo() });
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Error getting display info of the sign: " + ex.Message);

				return GetSignDisplayInfoResponse.CreateError(ex);
			}
		}

		private GetFontResponse OnGetFontRequestReceived(GetFontRequest req)
		{
			// There is no lookup check: an unknown FontID gives a success response with whatever
			// GetFont returns.
			var responseData = new GetFontResponseData() {Font = m_fontManager.GetFont(req.Data.FontID)};
			return GetFontResponse.CreateSuccess(responseData);
		}

		private InitLoadFontsFromSignResponse OnInitLoadFontsFromSignRequest(InitLoadFontsFromSignRequest req)
		{
			if (req == null)
			{
				return InitLoadFontsFromSignResponse.CreateError("Received a null InitLoadFontsFromSignRequest");
			} 
		    // Only the start of the load-from-sign operation happens here. Individual fonts are
		    // fetched through OnLoadFontFromSignRequest.
		    if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out var sign))
		    {
		        return InitLoadFontsFromSignResponse.CreateError("DMS not found.");

		    }

            try
            {
                sign.FontDictionary.InitLoadFontsFromSign();
            }
            catch (Exception e)
            {
                Logger.TraceError(e, $"Error initializing load fonts from sign operation for DMS {sign.Id}");
                return InitLoadFontsFromSignResponse.CreateError("Unable to initialize load fonts from sign operation: " + e.Message);
            }

            return InitLoadFontsFromSignResponse.CreateSuccess(new InitLoadFontsFromSignResponseData());
		}

	    private LoadFontFromSignResponse OnLoadFontFromSignRequest(LoadFontFromSignRequest req)
	    {
	        if (req == null)
	        {
	            return LoadFontFromSignResponse.CreateError("Received a null LoadFontFromSignRequest");
	        }
	        if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out var sign))
	        {
	            return LoadFontFromSignResponse.CreateError("DMS not found.");

	        }
	        try
	        {
	            sign.FontDictionary.LoadFontFromSign(req.Data.FontIndex);
	        }
	        catch (Exception e)
	        {
	            Logger.TraceError(e, $"Error loading font at index {req.Data.FontIndex} from DMS {sign.Id}");
	            return LoadFontFromSignResponse.CreateError($"Unable to load font at index {req.Data.FontIndex} from sign: {e.Message}");
            }

	        return LoadFontFromSignResponse.CreateSuccess(new LoadFontFromSignResponseData());
        }

	    public GetFontListForSignResponse OnGetFontListForSignRequest(GetFontListForSignRequest req)
	    {
	        if (req == null)
	        {
	            return GetFontListForSignResponse.CreateError("Received a null GetFontListForSignRequest");
	        }
	        if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out var sign))
	        {
	            return GetFontListForSignResponse.CreateError("DMS not found.");
	        }

	        // GetFromSign chooses between the sign's own font list and the stored one, as decided
	        // inside DMS.GetFontList.
	        var fonts = sign.GetFontList(req.Data.GetFromSign);

	        return GetFontListForSignResponse.CreateSuccess(new GetFontListForSignResponseData() {Fonts = fonts});
	    }

		public GetFontForSignResponse OnGetFontForSignRequest(GetFontForSignRequest req)
		{
			if (req == null)
			{
				return GetFontForSignResponse.CreateError("Received a null GetFontForSignRequest");
			}
		    Font font = new Font();
		    try
		    {
		        // An unknown sign id is not an error here: the response carries a new, empty Font.
		        if (m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out var sign))
		        {
		            font = sign.GetFontForSign(req.Data.FontIndex);
		        }
				
		        return GetFontForSignResponse.CreateSuccess(new GetFontForSignResponseData { Font = font });
            }
		    catch (Exception e)
		    {
		        return GetFontForSignResponse.CreateError("The DMS Plugin is having difficulty processing the request at this current time: " + e.Message);
		    }
        }

		public GetCommonFontListResponse OnGetCommonFontListRequest(GetCommonFontListRequest req)
		{
			if (req == null)
			{
				return GetCommonFontListResponse.CreateError("Received a null GetCommonFontListRequest");
			}

			var commonFontList = m_entityManager.GetCommonFonts().Select(x => x.Info).ToList();
			return GetCommonFontListResponse.CreateSuccess(new GetCommonFontListResponseData() { FontEntries = commonFontList });
		}

		public GetCommonFontResponse OnGetCommonFontRequest(GetCommonFontRequest req)
		{
			if (req == null)
			{
				return GetCommonFontResponse.CreateError("Received a null GetCommonFontRequest");
			}

			// The Where query is deferred, so Any and First each enumerate the common fonts list
			// returned by the single GetCommonFonts call.
			var commonFont = m_entityManager.GetCommonFonts().Where(x => x.Info.FontIndex == req.Data.FontIndex);

			if (!commonFont.Any())
			{
				return GetCommonFontResponse.CreateError($"Common font with index {req.Data.FontIndex} not found.");
			}

			return GetCommonFontResponse.CreateSuccess(new GetCommonFontResponseData() { Font = commonFont.First() });
		}

		public SaveFontFromSignResponse OnSaveFontFromSignRequest(SaveFontFromSignRequest req)
		{
			if (req == null)
			{
				return SaveFontFromSignResponse.CreateError("Received a null SaveFontFromSignRequest");
			}
			try
			{
				// An unknown sign id still returns success without writing any file.
				if (m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out var rDms))
				{
					rDms.SaveFontToFileFromSign(req.Data.FilePath, req.Data.FontIndex);
				}
				return SaveFontFromSignResponse.CreateSuccess(new SaveFontFromSignResponseData());
			}
			catch (Exception ex)
			{
				return SaveFontFromSignResponse.CreateError("The DMS Plugin is having difficulty processing the request at this current time: " + ex.Message);
			}
		}

		private AddFontFromSignToPluginResponse OnAddFontFromSignToPluginRequest(AddFontFromSignToPluginRequest req)
		{
			try
			{
				// The font read from the sign is registered under a fresh Guid on every call, so
				// repeating the request adds another copy. An unknown sign id returns success
				// without adding anything.
				if (m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out var rDms))
				{
					var font = rDms.GetFontForSign(req.Data.FontIndex);
					m_fontManager.AddFont(Guid.NewGuid(), font);
				}
				return AddFontFromSignToPluginResponse.CreateSuccess(new AddFontFromSignToPluginResponseData());
			}
			catch (Exception ex)
			{
				return AddFontFromSignToPluginResponse.CreateError("The DMS Plugin is having difficulty processing the request at this current time: " + ex.Message);
			}
		}

		private GetPageImagesResponse OnGetPageImagesRequest(GetPageImagesRequest arg)
		{
			var pages = m_dbManager.GetByMessageLogId(arg.Data.MsgId);
			// An empty page list for the message log id is reported as an error rather than as an
			// empty success.
			if (!pages.Any())
			{
				return GetPageImagesResponse.CreateError("No pages were found for this message.");
			}

			return GetPageImagesResponse.CreateSuccess(new GetPageImagesResponseData() { Pages = pages });
		}

		private GetKnownFontsResponse OnGetKnownFontsRequestReceived(GetKnownFontsRequest req)
		{
			return GetKnownFontsResponse.CreateSuccess(new GetKnownFontsResponseData { Fonts = m_fontManager.GetFontList() });
		}

		private GetSignsResponse OnGetSignsReceived(GetSignsRequest unused)
		{
			var signList = new List<DMSInfo>();
			// Builds a summary for every known sign. The name is taken from ResolveSignName, so an
			// entity name wins over the configured location.
			foreach (var sign in m_entityManager.EntityDictionary.Values)
			{
				var signInfo = sign.GetInfo();
				signInfo.StoredGraphics.Clear(); // This is too much data for the client to use.
				var signName = ResolveSignName(signInfo.Id);
				signInfo.Name = signName;
				signList.Add(signInfo);
			}
			return GetSignsResponse.CreateSuccess(new GetSignsResponseData
			{
				Signs = signList
			});
		}

		private GetKnownFontInfosResponse OnGetKnownFontInfosRequestReceived(GetKnownFontInfosRequest req)
		{
			Logger.TraceDebug("GetKnownFontInfos!");
			// Passes the fonts currently used by signs to the font manager, which builds the info
			// dictionary from them.
			return GetKnownFontInfosResponse.CreateSuccess(new GetKnownFontInfosResponseData { FontInfos = m_fontManager.GetFontInfoDictionary(m_entityManager.GetUsedFonts()) });
		}

		private UpdateFontListResponse OnUpdateFontListRequestReceived(UpdateFontListRequest req)
		{
			// Each entry is handled by its status: ToAdd reads the font file from the entry's Url
			// and registers it under the entry's Guid, ToDelete removes by Guid, and anything else
			// is only logged. The response is success whenever the loop finishes without an
			// exception.
			foreach (var fi in req.Data.Fonts)
			{
				switch (fi.Status)
				{
					case InfoStatus.ToAdd:
						m_fontManager.AddFont(fi.Guid, Font.ReadFromFile(fi.Url));
						break;
					case InfoStatus.ToDelete:
						m_fontManager.RemoveFont(fi.Guid);
						break;
					default:
						Logger.TraceWarning(string.Format("{0} a font '{1}' that has an {2}: {3}", "UpdateFontListRequest", fi.Name, "InfoStatus", fi.Status));
						break;
				}
			}
			return UpdateFontListResponse.CreateSuccess();
		}

		/// <summary>
		/// Gets a list of all tags.
		/// </summary>
		/// <param name="request">The get tags request.</param>
		/// <returns></returns>
		private GetTagsResponse OnGetTagsRequestReceived(GetTagsRequest request)
		{
			var tagList = m_dbManager.GetTags().ToList();
			return GetTagsResponse.CreateSuccess(new GetTagsResponseData { Tags = tagList });
		}

		private UpdateTagsResponse OnUpdateTagsReceived(UpdateTagsRequest arg)
		{
			// UpdateTags reports failure as false, which is turned into an error response.
			if (m_dbManager.UpdateTags(arg.Data.Tags))
			{
				Logger.TraceDebug("Update tags list was a success");
				return UpdateTagsResponse.CreateSuccess(new UpdateTagsResponseData());
			}
			Logger.TraceError("Could not update list of tags");
			return UpdateTagsResponse.CreateError("Could not update list of tags");

		}

		private ActivateTagResponse OnActivateTagReceived(ActivateTagRequest arg)
		{
			// The response is success regardless of how many signs DoTagUpdate actually changed.
			DoTagUpdate(true, arg.Data);
			return ActivateTagResponse.CreateSuccess(new ActivateTagResponseData());
		}

		private DeactivateTagResponse OnDeactivateTagReceived(DeactivateTagRequest arg)
		{
			DoTagUpdate(false, arg.Data);
			return DeactivateTagResponse.CreateSuccess(new DeactivateTagResponseData());
		}

		/// <summary>
		/// Helper method to activate a tag for either all signs, or a subset just the specific signs.
		/// </summary>
		/// <param name="doActivate">Tag activation status.</param>
		/// <param name="data">The data.</param>
		private void DoTagUpdate(bool doActivate, TagRequestData data)
		{
			// An empty sign list means every sign, handled by the entity manager. Otherwise each
			// listed id is handled here, and ids with no DMS are skipped. For example, Signs [A,
			// B] with B unknown updates A only.
			if (!data.Signs.Any())
			{
				m_entityManager.UpdateTaggedMessages(data.TagName, doActivate, data.TagId);
			}
			else
			{
				foreach (var signId in data.Signs)
				{
					DMS entity;
					if (m_entityManager.EntityDictionary.TryGetValue(signId, out entity))
					{
						// Follow-up work happens only when the tag activation changed the sign's
						// library: log the selected messages' MULTI text, re-evaluate the queue,
						// and raise a config-changed event.
						if (entity.Library.DoTagActivation(data.TagId, data.TagName, doActivate))
						{
							var msgs = entity.Library.SelectedMessages;
							var txt = "";
							foreach (var msg in msgs)
							{
								// Joins each selected message's MULTI text with a trailing space,
								// for the log line only.
								txt += msg.Msg.Multi + " ";
							}
							Logger.TraceError("DoTagUpdate " + txt);
							entity.EvaluateQueueNow(data.User, false);
							m_customEventsManager.RaiseConfigChangedEvent(entity.Id, entity.GetInfo());
						}
					}
				}
			}
		}

		/// <summary>
		/// Updates the category filters.
		/// </summary>
		/// <param name="arg">The argument.</param>
		/// <returns></returns>
		private UpdateCategoryFiltersResponse OnUpdateCategoryFiltersReceived(UpdateCategoryFiltersRequest arg)
		{
			// Checked first so an unknown sign gets an error without touching the entity manager.
			if (!m_entityManager.EntityDictionary.ContainsKey(arg.Data.SignId))
			{
				return UpdateCategoryFiltersResponse.CreateError(string.Format("Sign with ID [{0}] was not found", arg.Data.SignId));
			}

			m_entityManager.UpdateDmsCategoryFilters(arg.Data.SignId, arg.Data.Filters);
			return UpdateCategoryFiltersResponse.CreateSuccess(new UpdateCategoryFiltersResponseData());
		}

		/// <summary>
		///     Determines whether the plugin config is invalidated
		/// </summary>
		/// <param name="args">The EntitiesInvalidatedEventArgs</param>
		/// <returns>True if the plugin role changed, false otherwise</returns>
		private bool IsPluginConfigurationInvalidated(EntitiesInvalidatedEventArgs args)
		{
			var result = false;
			var failedToGetRoleEntity = false;
			// Returns true when some entry is the plugin's own Guid, the role entity can be read,
			// the update did not come from this process, and the role is online. Local updates are
			// ignored, so only changes made elsewhere cause a reload. A missing role is logged
			// once, after the loop.
			foreach (var entry in args.Entities)
			{
				if (entry.EntityGuid != PluginGuid)
				{
					continue;
				}

				var sub = Engine.GetEntity(PluginGuid) as Role;
				if (sub == null)
				{
					failedToGetRoleEntity = true;
				}
				else
				{
					if (!args.IsLocalUpdate && sub.IsOnline)
					{
						Logger.TraceDebug("Invalidate plugin detected on online role");
						result = true;
					}
				}
			}
			if (failedToGetRoleEntity)
			{
				Logger.TraceError("Unable to retrieve the Role entity");
			}
			return result;
		}

		/// <summary>
		/// Called when the UpdateSharedLibraryRequest is received
		/// </summary>
		/// <param name="request">The request</param>
		/// <returns>The response</returns>
		private UpdateSharedLibraryResponse OnUpdateSharedLibraryRequest(UpdateSharedLibraryRequest request)
		{
			Logger.TraceDebug("UpdateSharedLibraryMsgs");
			var lib = request.Data.Library.Library;

			// UpdateSharedLibrary reports failure as false. On success, the unchanged
			// configuration is pushed to the entity manager again, as after adding a single shared
			// message.
			if (!m_dbManager.UpdateSharedLibrary(lib))
			{
				Logger.TraceError("Updating RoleLibrary Messages failed.");
				return UpdateSharedLibraryResponse.CreateError("Updating RoleLibrary Messages failed.");
			}
			m_entityManager.UpdateConfiguration(m_pluginConfiguration);
			return UpdateSharedLibraryResponse.CreateSuccess();
		}

		/// <summary>
		///     Called when an GetSharedLibraryRequest is fired
		/// </summary>
		/// <param name="request">The request</param>
		/// <returns>A response with the SharedLibrary</returns>
		private GetSharedLibraryResponse OnGetSharedLibraryRequest(GetSharedLibraryRequest request)
		{
			var library = m_dbManager.GetSharedLibrary();
			var msgList = library.GetMessages();

			// Every message is reported with status Saved and keyed by its Id. ToDictionary throws
			// if two messages share an Id.
			var sharedLibraryDictionary = msgList.Select(msg => new SharedMsgInfo(msg.DbId)
			{
				Guid = msg.Id,
				Status = InfoStatus.Saved,
				Msg = msg
			}).ToDictionary(info => info.Guid);

			return GetSharedLibraryResponse.CreateSuccess(new GetSharedLibraryResponseData
			{
				Library = new SharedLibraryMsgs
				{
					SharedLibraryDictionary = sharedLibraryDictionary
				}
			});
		}

		private RefreshGraphicsListResponse OnRefreshGraphicsListReceived(RefreshGraphicsListRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnRefreshGraphicsListReceived",
					req.Data.SignId);
				return RefreshGraphicsListResponse.CreateError(errorMsg);
			}

			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance)
			{
				return RefreshGraphicsListResponse.CreateError("OnRefreshGraphicsListReceived - Sign " + signName + " is offline and not in maintenance");
			}

			try
			{
				Logger.TraceDebug(string.Format("Refreshing graphics for sign {0}", dms));
				string errString;
				// RefreshGraphicsList reports failure as false with a reason in errString. Only
				// thrown exceptions notify the user and raise a command-failure event.
				if (dms.RefreshGraphicsList(out errString))
				{
					return RefreshGraphicsListResponse.CreateSuccess(new RefreshGraphicsListResponseData());
				}
				return RefreshGraphicsListResponse.CreateError(errString);
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to refresh graphics for sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return RefreshGraphicsListResponse.CreateError(ex);
			}
		}

		private AddGraphicResponse OnAddGraphicReceived(AddGraphicRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnAddGraphicReceived",
					req.Data.SignId);
				return AddGraphicResponse.CreateError(errorMsg);
			}
		    
			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance)
			{
				return AddGraphicResponse.CreateError("OnAddGraphicReceived - Sign " + signName + " is offline and not in maintenance");
			}


			try
			{
				Logger.TraceDebug(string.Format("Adding graphic to sign {0}", dms));
				string errString;
				// StoreGraphic follows the same bool-plus-errString pattern: a false return is
				// answered with the reason and raises no failure event.
				if (dms.StoreGraphic(req.Data.Graphic, req.Data.User,out errString))
				{
					return AddGraphicResponse.CreateSuccess(new AddGraphicResponseData());
				}
				return AddGraphicResponse.CreateError(errString);
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to add graphic to sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return AddGraphicResponse.CreateError(ex);
			}
		}

		private DeleteGraphicResponse OnDeleteGraphicReceived(DeleteGraphicRequest req)
		{
			var signName = ResolveSignName(req.Data.SignId);
			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.SignId, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign ID {1} does not exist",
					"OnDeleteGraphicReceived",
					req.Data.SignId);
				return DeleteGraphicResponse.CreateError(errorMsg);
			}

			//Don't write to sign offline or not in maintenance mode
			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance)
			{
				return DeleteGraphicResponse.CreateError("OnDeleteGraphicReceived - Sign " + signName + " is offline and not in maintenance");
			}


			try
			{
				Logger.TraceDebug(string.Format("Deleting graphic from sign {0}", dms));
				string errString;
				// Index refers to the graphic's slot on the sign. A false return carries the
				// reason in errString, like the add case.
				if (dms.DeleteGraphic(req.Data.GraphicIndex, req.Data.User, out errString))
				{
					return DeleteGraphicResponse.CreateSuccess(new DeleteGraphicResponseData());
				}
				return DeleteGraphicResponse.CreateError(errString);
			}
			catch (Exception ex)
			{
				var msg1 = "Unable to delete graphic from sign '" + signName + "'";
				var msg2 = msg1 + ": " + ex.Message;
				Logger.TraceError(ex, msg2);
				Engine.ActionManager.SendMessage(req.Data.User.Guid, msg1);
				m_customEventsManager.RaiseCmdFailureEvent(req.Data.SignId, DateTime.Now, msg1);
				return DeleteGraphicResponse.CreateError(ex);
			}
		}

		private SetBrightnessResponse OnSetBrightnessReceived(SetBrightnessRequest req)
		{
			var signName = ResolveSignName(req.Data.DMSGuid);

			Logger.TraceDebug("Set brightness request received for sign " + signName + ".");

			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.DMSGuid, out dms))
			{
				var errorMsg = string.Format(
					"{0} - Sign {1} does not exist.",
					"OnSetBrightnessReceived",
					req.Data.DMSGuid);
				return SetBrightnessResponse.CreateError(errorMsg);
			}

			//Don't write to sign OFFLINE and not in Maintenance mode
			if (!dms.IsOnline && dms.Status.Mode != DMSMode.Maintenance)
			{
				return SetBrightnessResponse.CreateError("OnSetBrightnessReceived - Sign " + signName + " is offline and not in maintenance");
			}

			try
			{
				string errString;

				//Set brightness and check if it succeed
				if(dms.SetBrightness(req.Data.BrightnessMode, req.Data.BrightnessLevel, out errString)) {
					return SetBrightnessResponse.CreateSuccess(new SetBrightnessResponseData());
				}

				return SetBrightnessResponse.CreateError(errString);
				
			}
			catch (Exception ex)
			{
				return SetBrightnessResponse.CreateError(ex);
			}
		}

		/// <summary>
		///     Updates the running state of the Dms based on its adapter state.
		///     Does nothing if Dms is null.
		/// </summary>
		/// <param name="dms">The Dms instance.</param>
		private void UpdateDmsRunningState(DMS dms)
		{
			// Accepts a null DMS because OnSetModeRequestReceived's finally passes its local, and
			// returns early when the sign has no CustomEntity.
			if (dms == null)
			{
				return;
			}

			var entity = Engine.GetEntity(dms.Id) as CustomEntity;
			if (entity == null)
			{
				return;
			}

			var extraState = string.Empty;
			// Offline and Maintenance add a label to the entity state; other modes leave the extra
			// text empty.
			switch (dms.Status.Mode)
			{
				case DMSMode.Offline:
					extraState = Resources.STE_LABEL_MODE_OFFLINE;
					break;
				case DMSMode.Maintenance:
					extraState = Resources.STE_ACTION_MAINTENANCE_MODE;
					break;
			}

			// The running state is computed now and captured by the lambda. The queued update
			// applies that value even if the sign changes before it runs.
			var state = dms.ComputeRunningState();
			Engine.QueueUpdate(() => DMS.UpdateEntityState(entity, state, extraState));
		}

		/// <summary>
		///     Gets the DMSPlugin assembly version number used for versioning.
		/// </summary>
		private void InitializeVersionNumber()
		{
			try
			{
				// Reads the file version of the DLL on disk, not the assembly version. A failure
				// is logged and leaves m_version null.
				var info = FileVersionInfo.GetVersionInfo(typeof(DMSPlugin).Assembly.Location);
				m_version = info.FileVersion;
				Logger.TraceInformation("Plugin version " + m_version);
			}
			catch (Exception ex)
			{
				Logger.TraceError(ex, "Error getting current DLL version.");
			}
		}

		/// <summary>
		///     Gets the pixel test results.
		/// </summary>
		/// <param name="req">Request data object which has the SignGuid and TestGuid.</param>
		/// <returns></returns>
		private GetPixelTestResultsResponse OnGetPixelTestResultsRequest(GetPixelTestResultsRequest req)
		{
			var signName = ResolveSignName(req.Data.DmsGuid);

			Logger.TraceDebug("StartPixelTest request received for sign " + signName + ".");

			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.DmsGuid, out dms))
			{
				return GetPixelTestResultsResponse.CreateError("OnGetPixelTestResultsRequest - Sign " + signName + " doesn't exist in the entity manager.");
			}

			try
			{
				// The test to read is chosen by TestGuid from the request.
				return GetPixelTestResultsResponse.CreateSuccess(new GetPixelTestResultsResponseData
				{
					Results = dms.GetPixelTestResults(req.Data.TestGuid)
				});
			}
			catch (Exception ex)
			{
				return GetPixelTestResultsResponse.CreateError(ex);
			}
		}

		/// <summary>
		///     Gets the pixel test list.
		/// </summary>
		/// <param name="req">Request data object which has the DmsGuid.</param>
		/// <returns></returns>
		private GetPixelTestListResponse OnGetPixelTestListRequest(GetPixelTestListRequest req)
		{
			var signName = ResolveSignName(req.Data.DmsGuid);

			Logger.TraceDebug("GetPixelTestList request received for sign " + signName + ".");

			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.DmsGuid, out dms))
			{
				return GetPixelTestListResponse.CreateError("OnGetPixelTestListRequest - Sign " + signName + " doesn't exist in the entity manager.");
			}

			try
			{
				// The list of pixel tests is copied with ToList so the response owns its own list.
				return GetPixelTestListResponse.CreateSuccess(new GetPixelTestListResponseData
				{
					Tests = dms.GetPixelTestList().ToList()
				});
			}
			catch (Exception ex)
			{
				return GetPixelTestListResponse.CreateError(ex);
			}
		}

		/// <summary>
		///     Executes the start pixel test.
		/// </summary>
		/// <param name="req">The request data object which has the GUID.</param>
		/// <returns></returns>
		private StartPixelTestResponse OnStartPixelTestRequest(StartPixelTestRequest req)
		{
			var signName = ResolveSignName(req.Data.DmsGuid);

			Logger.TraceDebug("StartPixelTest request received for sign " + signName + ".");

			DMS dms;
			if (!m_entityManager.EntityDictionary.TryGetValue(req.Data.DmsGuid, out dms))
			{
				return StartPixelTestResponse.CreateError("OnStartPixelTestRequest - Sign " + signName + " doesn't exist in the entity manager.");
			}

			// A pixel test may only be started in maintenance mode; every other mode is refused
			// before the sign is touched.
			if (dms.Status.Mode != DMSMode.Maintenance)
			{
				return StartPixelTestResponse.CreateError("OnStartPixelTestRequest - Sign " + signName + " is not in maintenance mode.");
			}

			try
			{
				var testInfo = dms.StartNewPixelTest();
				// A test info with an empty Guid is treated as a failed start.
				if (testInfo.Guid == Guid.Empty)
				{
					var errorMsg = string.Format("Check the server logs as the start pixel test guid should not be {0}.", Guid.Empty);

					return StartPixelTestResponse.CreateError(errorMsg);
				}
				else
				{
					return StartPixelTestResponse.CreateSuccess(new StartPixelTestResponseData
					{
						TestInfo = testInfo
					});
				}
			}
			catch (Exception ex)
			{
				return StartPixelTestResponse.CreateError(ex);
			}
		}

		private CopyDmsConfigurationResponse OnCopyDmsConfigurationRequestReceived(CopyDmsConfigurationRequest arg)
		{
			Logger.TraceDebug("Received request to copy a DMS.");
			try
			{
				// One source configuration is copied to all destinations in a single entity
				// manager call. Only the exception message is returned on failure.
				m_entityManager.CopyDms(arg.Data.Source, arg.Data.Destinations);
				return CopyDmsConfigurationResponse.CreateSuccess();
			}
			catch (Exception ex)
			{
				return CopyDmsConfigurationResponse.CreateError(ex.Message);
			}
		}
        
		protected override void Dispose(bool disposing)
		{
			// Teardown roughly reverses the load: stop REST, shut down external control,
			// unregister request handlers, dispose the entity manager, then detach engine events
			// and subscriptions. Only after that are the timers, the data source manager, the
			// queue logger and the polling queue released. The flag is set even when disposing is
			// false, so a later managed dispose will not run.
			if (m_isDisposed) return;
            if (disposing)
			{
			    m_restApi?.Dispose();
				m_externalControlManager?.Shutdown();
				UnregisterRequestHandlers();
				if (m_entityManager != null)
					m_entityManager.Dispose();

				// Detaching from the engine events must happen here because the handler is an
				// instance method, and the engine would otherwise keep this plugin reachable.
				Engine.EventReceived -= OnEngineEventReceived;

                // Disposing the Rx subscriptions detaches the EntitiesInvalidated handler, so no
                // reload can start from a role change after this point.
                foreach (var disposable in m_disposables)
                {
                    disposable?.Dispose();
                }
                m_disposables.Clear();
                // Disposing a System.Threading.Timer stops future ticks but does not wait for a
                // callback already running.
                m_pollingTimer?.Dispose();
			    m_scheduleTimer?.Dispose();
			    m_msgCheckTimer?.Dispose();
			    m_dataSourceManager.Dispose();
			    m_pollingQueueLogger?.Dispose();
			    m_pollingQueue?.Dispose();
			}

		    m_isDisposed = true;
		}
		
		#region Plugin Diagnostics

		[Lantedor.Sdk.Diagnostics.Logging.DebugMethodAttribute(DisplayName = "Get Specific Configuration"), UserCommand("DMS Plugin")]
		public string GetSpecificConfiguration()
		{
			// Diagnostic command that returns the current configuration serialized with
			// Newtonsoft.Json, or the string "null" before any configuration has loaded.
			return JsonConvert.SerializeObject(m_pluginConfiguration);
		}
		#endregion

		private static Assembly OnCurrentDomainAssemblyResolve(object sender, ResolveEventArgs args)
		{
			try
			{
				string assemblyDirectory = Path.GetDirectoryName(typeof(DMSPlugin).Assembly.Location);

				// Keeps the simple name before the first comma. A request such as "DMSComms,
				// Culture=neutral" becomes "DMSComms", which is then looked up as DMSComms.dll
				// next to the plugin assembly.
				int fullNameLength = args.Name.Contains(",") ? args.Name.IndexOf(",", StringComparison.Ordinal) : args.Name.Length;
				if (assemblyDirectory != null)
				{
					string newAssemblyFullName = System.IO.Path.Combine(assemblyDirectory, args.Name.Substring(0, fullNameLength) + ".dll");
					// Returning null tells the runtime this handler could not supply the assembly,
					// so its normal load failure follows.
					return System.IO.File.Exists(newAssemblyFullName) ? Assembly.LoadFrom(newAssemblyFullName) : null;
				}
			}
			catch (Exception)
			{
				// Any error while building the path or loading the file is swallowed and reported
				// as "not found" by returning null.
				return null;
			}

			return null;
		}
	}
}
