/*
 * Keeps an in-memory map of sign (DMS) objects, keyed by engine entity Guid, in step with the
 * engine's DMS custom entities and with the sign, status, library and log tables in the database.
 * Engine and custom events reach the class through Rx subscriptions and run on one
 * EventLoopScheduler, which also runs the initial database load and the entity type registration.
 * After a change, the private map is copied into the public EntityDictionary, so readers get a
 * snapshot. InitializeFromDb must finish a load before four of the five handlers act on events.
 * UpdateConfiguration supplies the alarm Guid and the direct-control and logging flags, and
 * licenses are taken per sign and given back on deletion and disposal.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using Common.Logging;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Entities.Utilities;
using Lantedor.Sdk.Events;
using Lantedor.Sdk.Queries;
using Lantedor.Sdk.WeakEventManagers;
using Lantedor.ITS.Common.ITSCommon.Util;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.CustomEvents;
using Lantedor.ITS.DMS.Common.CustomEvents.Payloads;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Common.Extensions;
using Lantedor.ITS.DMS.Persistence;
using Lantedor.ITS.DMS.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;
using Lantedor.ITS.DMS.Server.Composition;
using Lantedor.ITS.DMS.Server.Contracts;
using Lantedor.ITS.DMS.Server.Util;
using ITSCommon.Serialization;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using PresentationCore=System.Windows.Media.Imaging;

namespace Lantedor.ITS.DMS.Server.Managers
{
    /// <summary>
    /// Owns the event subscriptions and the sign licenses; Dispose releases both.
    /// </summary>
    public class EntityManager : IEntityManager, IDisposable
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(EntityManager));
        /// <summary>
        /// Compared with the version of the registered DMS custom entity type in
        /// CreateDmsTypeIfNotExists. The type is re-registered only when this value is higher, for
        /// example 1.4 against a registered 1.3.
        /// </summary>
        private static readonly Version DmsEntityVersion = new Version(1, 4);
        private readonly IEngine m_engine;
        private readonly IDbManager m_dbManager;
        private readonly Guid m_pluginGuid;
        /// <summary>
        /// Single-threaded loop, wrapped by Catch in the constructor. A scheduled item that throws
        /// is logged, and the loop keeps running.
        /// </summary>
        private readonly IScheduler m_scheduler;
        private readonly IFontManager m_fontManager;
        private readonly ICustomEventsManager m_customEventsManager;
        private bool m_disposed;
        /// <summary>
        /// Messages of the shared library, read from the database during the initial load and again
        /// on each later UpdateConfiguration. Every sign's own library is merged with these.
        /// </summary>
        private IEnumerable<DMSLibraryMsg> m_sharedLibraryMessages;
        /// <summary>
        /// Guid.Empty until UpdateConfiguration sets it. It picks out the alarm rows in
        /// GetActiveDmsAlarms and the alarm events in the fifth subscription.
        /// </summary>
        private Guid m_dmsHsStatusAlarmGuid;
        /// <summary>
        /// Checked by four of the subscriptions when an event arrives. Events that come while it is
        /// false are dropped, not queued.
        /// </summary>
        private bool m_isSyncedWithDb;
        private readonly List<IDisposable> m_disposables = new List<IDisposable>();
        /// <summary>
        /// When false, signs whose configuration uses Direct control are forced offline, both at
        /// load and when their configuration changes.
        /// </summary>
        private bool m_isDirectControlAllowed = true;
        /// <summary>
        /// Plugin-wide default for message-change logging, used only when a sign's own
        /// LogMessageChangesToDb is null.
        /// </summary>
        private bool m_pluginLogMessageChangesToDb = true;
        /// <summary>
        /// Working map, changed in place by the handlers and the public methods. External readers
        /// should use EntityDictionary instead.
        /// </summary>
        private readonly Dictionary<Guid, DMS> m_entityDictionary = new Dictionary<Guid, DMS>();

        /// <summary>
        /// Replaced with a fresh copy of m_entityDictionary after changes. A caller still
        /// enumerating an older copy is not affected by later adds or removals.
        /// </summary>
        public Dictionary<Guid, DMS> EntityDictionary { get; private set; } = new Dictionary<Guid, DMS>();

        /// <summary>
        /// Throws ArgumentNullException for any null argument. Events are subscribed before the
        /// type registration is scheduled, but the handlers do nothing until InitializeFromDb sets
        /// the sync flag.
        /// </summary>
        public EntityManager(PluginInfo info, IEngine engine, IDbManager dbManager, IFontManager fontManager, ICustomEventsManager customEventsManager)
        {
            if (info == null)
            {
                throw new ArgumentNullException("info");
            }
            m_engine = engine ?? throw new ArgumentNullException("engine");
            m_dbManager = dbManager ?? throw new ArgumentNullException("dbManager");
            m_pluginGuid = info.PluginGuid;
            m_fontManager = fontManager ?? throw new ArgumentNullException("fontManager");
            m_customEventsManager = customEventsManager ?? throw new ArgumentNullException("customEventsManager");

            m_scheduler = new EventLoopScheduler();
            // Catch returns a wrapping scheduler. Returning true marks the exception as handled,
            // so later scheduled items still run.
            m_scheduler = m_scheduler.Catch<Exception>(
                e =>
                {
                    m_logger.Error("Exception caught in EntityManager's scheduler.", e);
                    return true; // handled
                });

            SubscribeEvents();

            // This needs to run in another thread because it requires ownership
            m_scheduler.Schedule(CreateDmsTypeIfNotExists);
        }

        /// <summary>
        /// Runs on the scheduler. Changes made locally, and any changes while the database is not
        /// Ready, are ignored. Only guids that are DMS custom entities and are already in the map
        /// get a new configuration; other invalidated entities are not added here.
        /// </summary>
        private void OnEntitiesInvalidated(object sender, EntitiesInvalidatedEventArgs e)
        {
            if (m_dbManager.GetDbStatus() != DbStatus.Ready || e.IsLocalUpdate)
            {
                return;
            }
            foreach (EntityUpdateInfo entityUpdate in e.Entities)
            {
                if (this.FoundCustomDmsEntity(entityUpdate.EntityGuid, out CustomEntity entity))
                {
                    if (m_entityDictionary.ContainsKey(entityUpdate.EntityGuid))
                    {
                        if (entity.Xml == null)
                        {
                            m_logger.Error($"EM.InvalidatedEntities null xml? {entity.Guid} / {entity.CustomEntityType}");
                        }
                        else
                        {
                            this.UpdateDmsConfiguration(entity, entityUpdate);
                        }
                    }
                }
            }
            // The snapshot is refreshed even when no sign changed.
            EntityDictionary = new Dictionary<Guid, DMS>(m_entityDictionary);
        }

        /// <summary>
        /// Acts on only two event groups, sign library updates and status changes. Events from an
        /// unknown source sign, or from any other group, end after logging. Any exception is caught
        /// by the outer handler and logged.
        /// </summary>
        private void OnCustomEventRaised(CustomEventInstance e)
        {
            try
            {
                if (m_dbManager.GetDbStatus() != DbStatus.Ready)
                {
                    return;
                }
                m_logger.Debug($"EM.ReceivedEvent");
                if (!m_entityDictionary.TryGetValue(e.SourceEntity, out DMS dms))
                {
                    m_logger.Error($"Could not find DMS with guid: {e.Id}");
                    return;
                }
                if (e.GroupId == CustomEventConstants.DMSUpdateSignLibraryGroupId)
                {
                    m_logger.Info("EM.ReceivedEvent: 'UpdateSignLibrary' Custom event received with message " + e.Message);

                    // Deserialised outside the inner try. A malformed message therefore reaches
                    // the outer catch, which only logs it; no user message or failure event is
                    // sent.
                    DmsUpdateSignLibraryEventPayload updateSignLibraryPayload = e.Message.Deserialize<DmsUpdateSignLibraryEventPayload>();

                    try
                    {
                        // The library is stored first and then read back, so the sign is given
                        // exactly what the database now holds.
                        m_dbManager.UpdateSignLibrary(updateSignLibraryPayload);
                        DmsUpdateSignLibraryEventPayload payload = m_dbManager.GetDmsSignLibraryPayload(updateSignLibraryPayload.EntityGuid);
                        dms.UpdateLibrary(payload.Library, false);
                    }
                    catch (Exception ex)
                    {
                        string msg = $"Unable to update sign library'{dms.Configuration.Location}'";
                        string longMsg = $"{msg}: {e.Message}";
                        m_logger.Error(longMsg, ex);
                        // On failure, the requesting user gets the short message, and a command
                        // failure event is raised for the payload's entity.
                        m_engine.ActionManager.SendMessage(updateSignLibraryPayload.UserGuid, msg);
                        m_customEventsManager.RaiseCmdFailureEvent(updateSignLibraryPayload.EntityGuid, DateTime.Now, msg);

                    }
                    return;
                }
                if (e.GroupId == CustomEventConstants.DMSStatusChangedGroupId)
                {
                    m_logger.Info("EM.ReceivedEvent: 'StatusChanged' Custom event received with message " + e.Message);
                    DmsStatusChangedEventPayload statusChangedPayload = e.Message.Deserialize<DmsStatusChangedEventPayload>();
                    // The status row is written on every StatusChanged event, whether or not the
                    // message changed.
                    m_dbManager.UpdateDmsStatus(dms.GetDbStatus());
                    // Changes made in Passive mode are neither logged nor stored.
                    if (statusChangedPayload.HasMsgChanged && statusChangedPayload.Status.Mode != DMSMode.Passive)
                    {
                        string logMsg = $"Sign {e.SourceEntity} message changed to '{statusChangedPayload.Status.Msg.Multi}'.  ";
                        // A null or whitespace initiator name is logged as 'System'. For example,
                        // a name of "  " gives " Initator: 'System'.".
                        if (statusChangedPayload.InitiatedBy?.Name == null || statusChangedPayload.InitiatedBy.Name.Trim().Length == 0)
                        {
                            logMsg += " Initator: 'System'.";
                        }
                        else
                        {
                            logMsg = logMsg + " Initator: '" + statusChangedPayload.InitiatedBy.Name + "'.";
                        }

                        m_logger.Info(logMsg);
                        // The log entry takes its text and beacon state from the sign's current
                        // message, not from the payload's Msg.
                        DMSComms.DMSMessage currentMessage = dms.GetCurrentMessage();
                        DmsMessageLog dmsMessageLog = new DmsMessageLog
                        {
                            Beacons = currentMessage.BeaconsActive,
                            DmsGuid = dms.Id,
                            Initiator = statusChangedPayload.InitiatedBy?.Name ?? "System",
                            MessageMulti = currentMessage.Multi,
                            Timestamp = DateTime.Now.ToUniversalTime(),
                        };
                       // The sign's own setting overrides the plugin default. If it is null, the
                       // plugin value decides; if it is false, nothing is stored even when the
                       // plugin value is true.
                       if (dms.Configuration.LogMessageChangesToDb ?? m_pluginLogMessageChangesToDb)
                        {
                            m_dbManager.AddDmsMessageLog(dmsMessageLog, currentMessage, dms.GetInfo(),dms.GetFontProvider());
                        }
                    }
                    EntityDictionary = new Dictionary<Guid, DMS>(m_entityDictionary);
                }
            }
            catch (Exception ex)
            {
                m_logger.Error($"Error handling custom event: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Events with null args or a null EventType return at once. Only the DMSTagTrigger custom
        /// event is handled. Its payload must deserialise, or a SerializationException is thrown
        /// and then logged by the catch below.
        /// </summary>
        private void OnEngineEventReceived(object sender, EventReceivedEventArgs args)
        {
            switch (args?.EventType)
            {
                case null:
                    return;
            }
            try
            {
                m_logger.Info("Event received: " + args.EventType.GetName());
                if (args is CustomEventReceivedEventArgs ed && ed.CustomEventId == (int)Lantedor.ITS.Common.ITSCommon.CustomEvents.DMSTagTrigger)
                {
                    m_logger.Info($"EM.ReceivedEvent: 'TriggerTag' custom event with message {ed.Message}");
                    DmsTagTriggerEventPayload eventPayload = Lantedor.Sdk.Entities.Utilities.SerializationHelper.DeserializeFromString<DmsTagTriggerEventPayload>(ed.Message);
                    if (eventPayload == null)
                    {
                        throw new SerializationException($"Unable to deserialize message {ed.Message}");
                    }

                    // No tag id is passed, so UpdateTaggedMessages uses its default of 0.
                    this.UpdateTaggedMessages(eventPayload.TagName, eventPayload.IsTagActivation);
                }
            } catch (Exception ex)
            {
                m_logger.Error("An unexpected exception: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs on the scheduler. Local removals are skipped, and so are all removals while the
        /// database is not Ready. Each removed guid is handled in its own try, so one failure does
        /// not stop the rest.
        /// </summary>
        private void OnEntitiesRemoved(object sender, EntitiesRemovedEventArgs e)
        {
            try
            {
                if (e.IsLocalUpdate)
                {
                    return;
                }
                if (m_dbManager.GetDbStatus() != DbStatus.Ready)
                {
                    return;
                }

                foreach (EntityUpdateInfo entityUpdate in e.Entities)
                {
                    try
                    {
                        Guid guid = entityUpdate.EntityGuid;
                        if (!m_entityDictionary.TryGetValue(guid, out DMS dms))
                        {
                            continue;
                        }

                        // The sign leaves the map before its rows are deleted. If a delete throws,
                        // the sign is already gone from the map, and only a warning is logged.
                        m_entityDictionary.Remove(guid);
                        m_dbManager.DeleteDmsStatus(dms.GetDbStatus());
                        m_dbManager.DeleteDms(dms.GetDbDms());
                        m_logger.Info($"DMS entity removed: {dms}");
                    }
                    catch (Exception ex2)
                    {
                        m_logger.Warn("Found dms entity with invalid configuration: " + ex2.Message, ex2);
                    }
                }

                EntityDictionary = new Dictionary<Guid, DMS>(m_entityDictionary);
            }
            catch (Exception ex)
            {
                m_logger.Error("Error handling removed entities: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Reads the entity's XML and sets the plugin Guid on it. If that changes the XML, it is
        /// written back and the engine update is awaited. The sign is updated only when its
        /// serialised configuration differs from the resulting text; identical text leaves it
        /// untouched.
        /// </summary>
        private void UpdateDmsConfiguration(CustomEntity customEntity, EntityUpdateInfo info)
        {
            if (m_entityDictionary.TryGetValue(info.EntityGuid, out DMS entity))
            {
                string text = customEntity.Xml;
                DMSConfiguration dmsConfiguration = text.Deserialize<DMSConfiguration>();
                if (dmsConfiguration.PluginGuid != m_pluginGuid)
                {
                    dmsConfiguration.PluginGuid = m_pluginGuid;
                    text = dmsConfiguration.Serialize();
                    // QueueUpdateAndWait blocks this scheduler thread until the engine has applied
                    // the write.
                    m_engine.QueueUpdateAndWait(delegate
                    {
                        customEntity.Xml = text;
                    });
                }
                if (entity.Configuration.Serialize() != text)
                {
                    // The sign is forced offline before the Direct-mode configuration is applied.
                    if (!m_isDirectControlAllowed && dmsConfiguration.ControlMode == ControlMode.Direct)
                    {
                        entity.ForceOffline();
                    }
                    entity.UpdateConfiguration(dmsConfiguration);
                    m_logger.Info($"EM.InvalidatedEntities/Updated DMS: {entity}");
                }
            } else
            {
                m_logger.Error($"Could not find DMS with guid: {info.EntityGuid}");
            }
        }

        /// <summary>
        /// Returns true only when the engine entity is a CustomEntity with the DMS type identifier.
        /// The out value can be a non-null CustomEntity of another type while the result is false.
        /// </summary>
        private bool FoundCustomDmsEntity(Guid guid, out CustomEntity entity)
        {
            entity = (m_engine.GetEntity(guid) as CustomEntity);
            return entity != null && entity.CustomEntityType == Constants.DmsEntityTypeIdentifier;
        }

        /// <summary>
        /// Builds a map from sign Guid to alarm instance id from the active alarm table, using only
        /// rows whose column 1 equals the configured alarm Guid. Column 0 is the instance id and
        /// column 2 the source sign. If a sign has several rows, the first one wins.
        /// </summary>
        private Dictionary<Guid, int> GetActiveDmsAlarms()
        {
            Dictionary<Guid, int> dictionary = new Dictionary<Guid, int>();
            foreach (System.Data.DataRow dataRow in m_engine.AlarmManager.GetActiveAlarms().Rows)
            {
                // The double negative amounts to an equality test with m_dmsHsStatusAlarmGuid.
                if (!((Guid)dataRow[1] != m_dmsHsStatusAlarmGuid))
                {
                    int instanceId = (int)dataRow[0];
                    Guid key = (Guid)dataRow[2];
                    if (!dictionary.ContainsKey(key))
                    {
                        dictionary.Add(key, instanceId);
                    }
                }
            }
            return dictionary;
        }

        /// <summary>
        /// Reached only for AlarmTriggered events whose SourceGuid equals the configured alarm
        /// Guid, and it is not gated by the sync flag. The sign is looked up by the alarm event's
        /// own SourceGuid.
        /// </summary>
        private void UpdateAlarmInstanceId(object sender, EventReceivedEventArgs e)
        {
            AlarmTriggeredRoutableEventArgs alarmTriggeredRoutableEventArgs = e as AlarmTriggeredRoutableEventArgs;
            Guid sourceGuid = alarmTriggeredRoutableEventArgs.AlarmEvent.SourceGuid;
            int instanceId = alarmTriggeredRoutableEventArgs.AlarmEvent.InstanceId;
            if (m_entityDictionary.TryGetValue(sourceGuid, out DMS dms))
            {
                dms.AlarmInstanceId = instanceId;
                EntityDictionary = new Dictionary<Guid, DMS>(m_entityDictionary);
                return;
            }
            m_logger.Warn($"Could not find a dms with guid: {sourceGuid}");
        }

        /// <summary>
        /// A license is acquired first with the ThrowException strategy, so a missing license ends
        /// in the catch: errorMsg is set and Guid.Empty is returned. The entity is created,
        /// configured and attached to an area inside one engine transaction, and the local sign and
        /// its database rows are then created by AddEntity.
        /// </summary>
        public Guid CreateDms(string name, UserInfo user, Guid areaGuid, DmsModel model, ControlMode controlMode, out string errorMsg)
        {
            Guid guid = Guid.Empty;
            errorMsg = string.Empty;
            try
            {
                ITSLicenseManager.AcquireLicenses(m_engine.LicenseManager, Constants.DmsEntityTypeIdentifier, typeof(DMS), 1, ITSLicenseManager.FailureStrategy.ThrowException);
                CustomEntity ent = null;
                m_engine.QueueUpdateAndWait(delegate
                {
                    m_engine.TransactionManager.CreateTransaction();
                    ent = m_engine.CreateCustomEntity(name, Constants.DmsEntityTypeIdentifier);
                    // Desktop and Mechanical models get no font or graphics support; every other
                    // model gets both.
                    bool fontSupport = model != DmsModel.Desktop && model != DmsModel.Mechanical;
                    bool graphicsSupport = model != DmsModel.Desktop && model != DmsModel.Mechanical;
                    string text = new DMSConfiguration
                    {
                        Model = model,
                        SupportsFont = fontSupport,
                        SupportsGraphics = graphicsSupport,
                        ControlMode = controlMode
                    }.Serialize();
                    ent.Xml = text;
                    ent.ReleaseOwnership();
                    // The area parent is added only when the Guid is non-empty and resolves to an
                    // Area entity; otherwise the sign has no area parent.
                    if (areaGuid != Guid.Empty && m_engine.GetEntity(areaGuid) is Area area)
                    {
                        m_logger.Debug("Adding DMS to area " + area.Name);
                        ent.AddHierarchicalParent(areaGuid);
                    }
                    m_engine.TransactionManager.CommitTransaction(true);
                });
                if (ent != null)
                {
                    // AddEntity logs and swallows its own errors. A returned Guid therefore shows
                    // that the engine entity exists, not that the sign and its database rows were
                    // created.
                    AddEntity(ent);
                    EntityDictionary = new Dictionary<Guid, DMS>(m_entityDictionary);
                    guid = ent.Guid;
                }
                else
                {
                    errorMsg = "Failure creating DMS entity.";
                }
            }
            catch (Exception ex)
            {
                errorMsg = "Error adding DMS entity: " + ex.Message;
                m_logger.Error("Error adding DMS entity.", ex);
            }
            return guid;
        }

        /// <summary>
        /// The engine entity is deleted first. Only if the sign is in the map are its status and
        /// sign rows deleted and one license released. The result is true even when the Guid was
        /// not in the map, and false only if an exception was thrown.
        /// </summary>
        public bool DeleteDms(Guid entityGuid, UserInfo user, out string errorMsg)
        {
            bool result = false;
            errorMsg = string.Empty;
            try
            {
                m_engine.QueueUpdateAndWait(delegate
                {
                    m_engine.DeleteEntity(entityGuid);
                });
                if (m_entityDictionary.TryGetValue(entityGuid, out DMS dms))
                {
                    m_entityDictionary.Remove(entityGuid);
                    m_dbManager.DeleteDmsStatus(dms.GetDbStatus());
                    m_dbManager.DeleteDms(dms.GetDbDms());
                    ITSLicenseManager.ReleaseLicenses(m_engine.LicenseManager, Constants.DmsEntityTypeIdentifier, typeof(DMS), 1);
                }
                result = true;
            }
            catch (Exception ex)
            {
                m_logger.Error($"Error removing DMS entity {entityGuid}.", ex);
                errorMsg = "Error removing DMS entity: " + ex.Message + ".";
            }
            return result;
        }

        /// <summary>
        /// Throws on a null config. The three settings take effect before the try, so they stay
        /// applied even if the shared library reload fails. Before the first load, the library is
        /// left to InitializeFromDb.
        /// </summary>
        public void UpdateConfiguration(PluginConfiguration config)
        {
            if (config == null)
            {
                throw new ArgumentNullException("config");
            }

            m_dmsHsStatusAlarmGuid = config.DmsHsStatusAlarmGuid;
            m_isDirectControlAllowed = config.IsDirectModeAllowed;
            m_pluginLogMessageChangesToDb = config.LogMessageChangesToDb;
            try
            {
                if (m_isSyncedWithDb)
                {
                    m_sharedLibraryMessages = m_dbManager.GetSharedLibrary().GetMessages();
                    UpdateDmsWithSharedMessages();
                }
            }
            catch (Exception ex)
            {
                m_logger.Error("Error updating configuration: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Iterates over a copy of the values. Each sign whose library reports a change from the
        /// tag activation is polled at once and announced with a configuration-changed event.
        /// </summary>
        public void UpdateTaggedMessages(string tagName, bool isSelected, int tagId = 0)
        {
            try
            {
                foreach (var dms in m_entityDictionary.Values.ToList())
                {
                    if (dms.Library.DoTagActivation(tagId, tagName, isSelected))
                    {
                        dms.PollNowAsync(null);
                        m_customEventsManager.RaiseConfigChangedEvent(dms.Id, dms.GetInfo());
                    }
                }
            }
            catch (Exception ex)
            {
                m_logger.Error("Error updating tagged messages: " + ex.Message, ex);
            }   
        }

        /// <summary>
        /// Unknown sign ids are ignored. The sign's filters are updated before the database, and a
        /// database error is only logged.
        /// </summary>
        public void UpdateDmsCategoryFilters(Guid signId, IEnumerable<CategoryFilter> filters)
        {
            try
            {
                if (!m_entityDictionary.ContainsKey(signId))
                {
                    return;
                }
                m_entityDictionary[signId].UpdateFilters(filters);
                m_dbManager.UpdateCategoryFilters(signId, filters);
            } catch (Exception ex)
            {
                m_logger.Error("Error updating category filters: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Only the scheduling is inside this try. The load itself runs later on the scheduler and
        /// retries every 2 seconds until the sign list, the status list and the font manager are
        /// all ready.
        /// </summary>
        public void InitializeFromDb()
        {
            try
            {
                m_logger.Info("Initializing entities from database.");
                m_scheduler.Schedule(async () =>
                {
                    m_isSyncedWithDb = false;
                    while (!m_isSyncedWithDb)
                    {
                        // The map is cleared on each attempt, so signs added by an attempt that
                        // failed part-way are discarded.
                        m_entityDictionary.Clear();
                        IEnumerable<Persistence.Models.Dms> dmsList = m_dbManager.GetDmsList();
                        IEnumerable<DmsStatus> dmsStatusList = m_dbManager.GetDmsStatusList();
                        if (dmsList != null && dmsStatusList != null && m_fontManager.IsSyncedWithDb)
                        {
                            // The shared library and each sign's library are read before the signs
                            // are put together, so a failed read is retried like the lists; an empty
                            // library would take the messages off the signs and be saved.
                            try
                            {
                                m_sharedLibraryMessages = m_dbManager.GetSharedLibrary().GetMessages();
                                InitializeDmsEntities(dmsList);
                            }
                            catch (Exception ex)
                            {
                                m_logger.Error("Could not get the shared library or a sign's library from the database. Will try again in 2 seconds.", ex);
                                // Rx's Sleep on the scheduler returns an awaitable, so the retry
                                // continues on the scheduler after the delay.
                                await m_scheduler.Sleep(TimeSpan.FromSeconds(2));
                                continue;
                            }
                            // Statuses are applied after the signs exist, because each status
                            // looks up its sign in the map. A status with no sign is only logged.
                            InitializeDmsStatuses(dmsStatusList);
                            EntityDictionary = new Dictionary<Guid, DMS>(m_entityDictionary);
                            UpdateDmsWithSharedMessages();
                            // The flag is set before licenses are acquired, so the loop ends even
                            // if AcquireLicenses throws.
                            m_isSyncedWithDb = true;
                            AcquireLicenses();
                            m_logger.Info("Synced with the DB!!!!");
                            RunCustomEntityQuery();
                        }
                        else
                        {
                            m_logger.Warn("Could not get DmsList or DmsStatusList from the database. Will try again in 2 seconds.");
                            await m_scheduler.Sleep(TimeSpan.FromSeconds(2));
                        }
                    }
                });
            }
            catch (System.ComponentModel.LicenseException ex)
            {
                m_logger.Error("Error during initialization from database: " + ex.Message, ex);
                throw;
            }
            catch (Exception ex)
            {
                m_logger.Error("Error during initialization from database: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Each destination keeps its own PluginGuid. The copied settings are serialised per
        /// destination, written to its entity, and then applied to the local sign through
        /// DmsInvalidated. Destinations that are not custom entities, or that have blank XML, are
        /// skipped.
        /// </summary>
        public void CopyDms(DMSInfo source, List<Guid> destinations)
        {
            DMS dms;
            DMSConfiguration configToCopy;
            try
            {
                m_entityDictionary.TryGetValue(source.Id, out dms);
            }
            catch (Exception e)
            {
                m_logger.Error("Unable to copy dms config: " + e.Message);
                throw new ArgumentNullException(e.Message);
            }
            configToCopy = dms.Configuration.GetConfigToCopy();
            foreach (Guid destination in destinations)
            {
                if (!(m_engine.GetEntity(destination) is CustomEntity entity) || string.IsNullOrWhiteSpace(entity.Xml))
                {
                    continue;
                }
                DMSConfiguration dmsConfiguration = entity.Xml.Deserialize<DMSConfiguration>();
                if (dmsConfiguration != null)
                {
                    // configToCopy is shared across destinations, so its PluginGuid is overwritten
                    // before each serialisation.
                    configToCopy.PluginGuid = dmsConfiguration.PluginGuid;
                    string configStr = configToCopy.Serialize();
                    m_engine.QueueUpdateAndWait(() => entity.Xml = configStr);
                    DmsInvalidated(destination);
                }
            }
        }

        /// <summary>
        /// Returns null if the Guid is not a custom entity; otherwise it returns the same sign
        /// object. The configuration is replaced only when the entity XML differs from the
        /// serialised current one and deserialises to a non-null value. No plugin Guid stamping and
        /// no offline forcing happen here.
        /// </summary>
        public DMS UpdateDms(Guid guid, DMS dms)
        {

            if (!(m_engine.GetEntity(guid) is CustomEntity entity))
            {
                m_logger.Debug($"Unable to get entity {guid} in UpdateDms");
                return null;
            }
            string text = entity.Xml;
            if (!dms.Configuration.Serialize().Equals(text))
            {
                DMSConfiguration dmsConfiguration = text.Deserialize<DMSConfiguration>();
                if (dmsConfiguration != null)
                {
                    m_logger.Debug("Updating config of DMS " + entity.Name);
                    dms.UpdateConfiguration(dmsConfiguration);
                }
            }
            return dms;
        }

        /// <summary>
        /// Entries without a matching DMS entity or XML are logged and skipped. Exceptions from
        /// InitializeDms propagate to the retry in InitializeFromDb.
        /// </summary>
        private void InitializeDmsEntities(IEnumerable<Persistence.Models.Dms> dmsEntities)
        {
            foreach (Persistence.Models.Dms item in dmsEntities)
            {
                if (!FoundCustomDmsEntity(item.DmsEntityGuid, out CustomEntity entity) || entity.Xml == null)
                {
                    m_logger.Error($"Found a DMS without a CustomEntity or a XML configuration: {item.DmsEntityGuid}");
                }
                else
                {
                    InitializeDms(item, entity);
                }
            }
        }

        private void InitializeDmsStatuses(IEnumerable<DmsStatus> dmsStatuses)
        {
            foreach (DmsStatus dmsStatus in dmsStatuses)
            {
                if (m_entityDictionary.TryGetValue(dmsStatus.DmsEntityGuid, out DMS dms))
                {
                    // For example, a Direct-mode sign with direct control disallowed is loaded
                    // with toOffline set to true.
                    bool toOffline = dms.Configuration.ControlMode == ControlMode.Direct && !m_isDirectControlAllowed;
                    dms.InitializeStatusFromDb(dmsStatus, toOffline);
                    UpdateDmsRunningState(dms);
                }
                else
                {
                    m_logger.Error($"Found a DMS Status without a DMS: {dmsStatus.DmsEntityGuid}");
                }
            }
        }

        /// <summary>
        /// Takes one license per loaded sign, for example 12 for 12 signs. No call is made when the
        /// map is empty.
        /// </summary>
        private void AcquireLicenses()
        {
            if (m_entityDictionary.Count <= 0)
            {
                return;
            }
            ITSLicenseManager.AcquireLicenses(m_engine.LicenseManager, Constants.DmsEntityTypeIdentifier, typeof(DMS), m_entityDictionary.Count, ITSLicenseManager.FailureStrategy.ThrowException);
        }

        /// <summary>
        /// Passes the entity's serialised status, running state and a mode label to the engine
        /// without waiting. Offline and Maintenance modes get a label; other modes get an empty
        /// one. For example, Maintenance while not online gives NotRunning with the maintenance
        /// label.
        /// </summary>
        private void UpdateDmsRunningState(DMS dms)
        {
            if (!(m_engine.GetEntity(dms.Id) is CustomEntity entity))
            {
                return;
            }
            string extraState = string.Empty;
            switch (dms.Status.Mode)
            {
                case DMSMode.Offline:
                    extraState = (Properties.Resources.STE_LABEL_MODE_OFFLINE);
                    break;
                case DMSMode.Maintenance:
                    extraState = (Properties.Resources.STE_ACTION_MAINTENANCE_MODE);
                    break;
            }
            // Passive mode counts as running even when the sign is not online.
            State newState = ((dms.IsOnline || dms.Status.Mode == DMSMode.Passive) ? State.Running : State.NotRunning);
            m_engine.QueueUpdate(delegate
            {
                UpdateEntityState(entity, newState, dms.Status, extraState);
            });
        }

        /// <summary>
        /// State is always rewritten. RunningState and StateExtra change only when the running
        /// state changes, so going from Offline to Maintenance while staying NotRunning keeps the
        /// old label.
        /// </summary>
        private static void UpdateEntityState(CustomEntity entity, State newState, DMSStatus dmsStatus, string stateExtra)
        {
            try
            {
                entity.State = dmsStatus.Serialize();
            }
            catch (Exception ex)
            {
                m_logger.Warn("Error updating entity state: " + ex.Message, ex);
            }
            if (entity.RunningState == newState)
            {
                return;
            }
            try
            {
                entity.RunningState = newState;
                entity.StateExtra = stateExtra;
            }
            catch (Exception ex2)
            {
                m_logger.Warn("Error updating entity running state and/or state extra: " + ex2.Message, ex2);
            }
        }

        /// <summary>
        /// Merges the shared library into every sign in the map.
        /// </summary>
        private void UpdateDmsWithSharedMessages()
        {
            foreach (KeyValuePair<Guid, DMS> item in m_entityDictionary)
            {
                UpdateDmsWithSharedMessages(item.Value);
            }
        }

        /// <summary>
        /// Child messages point to their shared parent through ParentMsgGuid. Orphaned children are
        /// removed, and children whose parent no longer fits the sign are removed. Fitting parents
        /// either refresh their child or get a new one. The result is stored with false, the sign
        /// is polled, and a library update event is raised under the logged-in user.
        /// </summary>
        private void UpdateDmsWithSharedMessages(DMS dms)
        {
            try
            {
                // Lazy query, so it is re-evaluated on each Contains call.
                IEnumerable<Guid> actualParentGuids = m_sharedLibraryMessages.Select((DMSLibraryMsg i) => i.Id);

                List<DMSLibraryMsg> messages = dms.Library.GetMessages();

                // remove local library messages that are not visible anymore, since parent msg has been deleted
                messages.RemoveAll(m => m.ParentMsgGuid != Guid.Empty && !actualParentGuids.Contains(m.ParentMsgGuid));

                foreach (DMSLibraryMsg sharedMsg in m_sharedLibraryMessages)
                {
                    // Only the first child is refreshed; the removal below drops every child of
                    // that parent.
                    DMSLibraryMsg child = messages.FirstOrDefault(i => i.ParentMsgGuid == sharedMsg.Id);
                    if (!sharedMsg.CanFitDms(dms.GetFontProvider(), dms.Configuration))
                    {
                        //force to remove message
                        if (child != null)
                        {
                            messages.RemoveAll(i => i.ParentMsgGuid == sharedMsg.Id);
                        }
                        continue;
                    }

                    if (child == null)
                    {
                        // A new child gets a fresh Guid before inheriting from its parent.
                        DMSLibraryMsg msg = new DMSLibraryMsg {Id = Guid.NewGuid()};
                        msg = msg.InheritFromMsg(sharedMsg, dms.Configuration);
                        messages.Add(msg);
                    }
                    else
                    {
                        child.InheritFromMsg(sharedMsg, dms.Configuration);
                    }
                }
                dms.UpdateLibrary(messages, false);
                dms.PollNowAsync(null);

                m_customEventsManager.RaiseUpdateSignLibraryEvent(dms.Id, dms.Library.GetMessages(), m_engine.LoggedUser.Guid);
            }
            catch (Exception e)
            {
                m_logger.Error("An error occurred while updating DMS' with Shared Messages", e);
            }
        }

        /// <summary>
        /// Sets the plugin Guid in the entity XML when needed and waits for the write. It then
        /// builds the sign with its stored font, configuration and graphics, its active alarm
        /// instance, its stored library (applied with true) and its category filters. The active
        /// alarm table is read once per sign.
        /// </summary>
        private void InitializeDms(Persistence.Models.Dms dmsModel, CustomEntity entity)
        {
            DMSConfiguration config = entity.Xml.Deserialize<DMSConfiguration>();
            if (config.PluginGuid != m_pluginGuid)
            {
                config.PluginGuid = m_pluginGuid;
                m_engine.QueueUpdateAndWait(delegate
                {
                    entity.Xml = config.Serialize();
                });
            }

            DMS dms = new DMS(dmsModel.DmsEntityGuid, config, m_fontManager.GetFont(dmsModel.DmsFontGuid));
            dms.InitializeConfigFromDb(dmsModel);
            dms.InitializeGraphicsFromDb();
            if (GetActiveDmsAlarms().TryGetValue(dms.Id, out int value))
            {
                dms.AlarmInstanceId = value;
            }

            DmsUpdateSignLibraryEventPayload payload = m_dbManager.GetDmsSignLibraryPayload(dms.Id);
            dms.UpdateLibrary(payload.Library, true);
            dms.UpdateFilters(m_dbManager.GetDmsCategoryFilters(dms.Id));
            // Dictionary.Add throws on a duplicate Guid; in the initial load that sends the
            // attempt to the retry.
            m_entityDictionary.Add(dmsModel.DmsEntityGuid, dms);
        }

        /// <summary>
        /// Runs an entity configuration report query for custom entities with an empty filter
        /// value. Only success is logged, and the results are not used.
        /// </summary>
        private void RunCustomEntityQuery()
        {
            var query = m_engine.ReportManager.CreateReportQuery(ReportType.EntityConfiguration) as EntityConfigurationQuery;
            if (query == null)
            {
                return;
            }

            // The filter value is an empty byte array.
            query.EntityTypeFilter.Add(EntityType.CustomEntity, new byte[] {});
            var queryResults = query.Query();
            if (queryResults.Success)
            {
                m_logger.Debug("Query was successful.");
            }
        }

        /// <summary>
        /// A null XML gives a default configuration; any non-null string, even a blank one, is
        /// deserialised. The configuration is stamped with the plugin Guid and written back without
        /// waiting. Database ids are assigned from AddDms and AddDmsStatus. A failure before the
        /// Add leaves the map unchanged, and the failure is logged as a warning.
        /// </summary>
        private void AddEntity(CustomEntity entity)
        {
            string serializedConfig;
            try
            {
                DMSConfiguration dmsConfiguration = new DMSConfiguration();
                if (entity.Xml != null && (entity.Xml != null || entity.Xml.Trim().Length > 0))
                {
                    m_logger.Debug("We don't have a null xml");
                    dmsConfiguration = entity.Xml.Deserialize<DMSConfiguration>();
                }
                if (dmsConfiguration.PluginGuid != m_pluginGuid)
                {
                    dmsConfiguration.PluginGuid = m_pluginGuid;
                }
                serializedConfig = dmsConfiguration.Serialize();
                m_engine.QueueUpdate(() => entity.Xml = serializedConfig);
                // New signs start with the font manager's default font, not one read from the
                // database.
                DMS dms = new DMS(entity.Guid, dmsConfiguration, m_fontManager.DefaultFont());
                // Its status is set from its own new status record, as a loaded sign's is from the
                // stored one, so it gets the same blank custom message.
                dms.InitializeStatusFromDb(dms.GetDbStatus(), false);
                Persistence.Models.Dms dbDms = dms.GetDbDms();
                DmsStatus dbStatus = dms.GetDbStatus();
                dbDms.Id = m_dbManager.AddDms(dbDms);
                dbStatus.Id = m_dbManager.AddDmsStatus(dbStatus);
                m_entityDictionary.Add(entity.Guid, dms);
                UpdateDmsWithSharedMessages(dms);
                m_logger.Info($"DMS entity added: {dms}");
            }
            catch (Exception ex)
            {
                m_logger.Warn("Found dms entity with invalid configuration: " + ex.Message, ex);
            }
        }

        /// <summary>
        /// Runs on the engine update thread and waits for it. The version check works like this:
        /// with a registered 1.4 or 1.5, CompareTo is 0 or negative and nothing is written. With
        /// 1.3 it is positive, so the descriptor is rebuilt and passed to
        /// AddOrUpdateCustomEntityType.
        /// </summary>
        private void CreateDmsTypeIfNotExists()
        {
            m_engine.QueueUpdateAndWait(() =>
            {
                SystemConfiguration systemConfiguration = m_engine.GetEntity(SystemConfiguration.SystemConfigurationGuid) as SystemConfiguration;
                if (systemConfiguration == null)
                {
                    m_logger.Error("CreateDmsTypeIfNotExists: Failed to get System Configuration.");
                    return;
                }
                CustomEntityTypeDescriptor customEntityTypeDescriptor = systemConfiguration.GetCustomEntityTypeDescriptor(Constants.DmsEntityTypeIdentifier);
                if (customEntityTypeDescriptor != null)
                {
                    int versionComparison = DmsEntityVersion.CompareTo(customEntityTypeDescriptor.Version);
                    if (versionComparison <= 0)
                    {
                        m_logger.Debug("DMS entity type already exist on the directory");
                        if (versionComparison < 0)
                        {
                            m_logger.Debug("Did we downgrade the DMS entity type?");
                        }

                        return;
                    }
                }
                m_logger.Info("Custom entity type for DMS does not exist. Creating it now.");
                CustomEntityTypeDescriptor dmsTypeDescriptor = new CustomEntityTypeDescriptor(Constants.DmsEntityTypeIdentifier, "DMS", CustomEntityTypeCapabilities.CanGenerateEvents | CustomEntityTypeCapabilities.CanLinkToZones | CustomEntityTypeCapabilities.IsHierarchical, DmsEntityVersion)
                {
                    LargeIcon = new PresentationCore.BitmapImage(new Uri("pack://application:,,,/Lantedor.ITS.DMS.Server;Component/Resources/dms-large.png", UriKind.RelativeOrAbsolute))
                };
                // Viewing and modifying DMS entities require the same privileges as viewing and
                // modifying areas.
                dmsTypeDescriptor.ViewPrivilege = new SdkPrivilege(SdkPrivilege.ViewAreas);
                dmsTypeDescriptor.ModifyPrivilege = new SdkPrivilege(SdkPrivilege.ModifyAreas);
                systemConfiguration.AddOrUpdateCustomEntityType(dmsTypeDescriptor);
            });
        }

        /// <summary>
        /// Adds five subscriptions to m_disposables so that Dispose can end them. The Where filters
        /// run on the thread that raised the event; the handlers run on the scheduler.
        /// EventReceived is subscribed twice: once for tag triggers gated by sync, and once for
        /// alarm triggers with no sync gate.
        /// </summary>
        private void SubscribeEvents()
        {
            m_disposables.Add(Observable.FromEventPattern<EntitiesRemovedEventArgs>(x => m_engine.EntitiesRemoved += x, x => m_engine.EntitiesRemoved -= x).Where(x => m_isSyncedWithDb).ObserveOn(m_scheduler).Subscribe(x => OnEntitiesRemoved(x.Sender, x.EventArgs)));
            m_disposables.Add(Observable.FromEventPattern<EntitiesInvalidatedEventArgs>(x => m_engine.EntitiesInvalidated += x, x => m_engine.EntitiesInvalidated -= x).Where(x => m_isSyncedWithDb).ObserveOn(m_scheduler).Subscribe(x => OnEntitiesInvalidated(x.Sender, x.EventArgs)));
            m_disposables.Add(Observable.FromEventPattern<EventReceivedEventArgs>(evt => m_engine.EventReceived += evt, evt => m_engine.EventReceived -= evt).Where(x => m_isSyncedWithDb).ObserveOn(m_scheduler).Subscribe(x => OnEngineEventReceived(x.Sender, x.EventArgs)));
            m_disposables.Add(Observable.FromEventPattern<CustomEventInstance>(evt => m_customEventsManager.RaisedCustomEvent += evt, evt => m_customEventsManager.RaisedCustomEvent -= evt).Where(x => m_isSyncedWithDb).ObserveOn(m_scheduler).Subscribe(x => OnCustomEventRaised(x.EventArgs)));
            m_disposables.Add(Observable.FromEventPattern<EventReceivedEventArgs>(x => m_engine.EventReceived += x, x => m_engine.EventReceived -= x).Where(x => x.EventArgs.SourceGuid == m_dmsHsStatusAlarmGuid && x.EventArgs.EventType == EventType.AlarmTriggered).ObserveOn(m_scheduler).Subscribe(x => UpdateAlarmInstanceId(x.Sender, x.EventArgs)));
        }

        /// <summary>
        /// Re-applies the entity XML to a known sign. Unknown Guids are ignored.
        /// </summary>
        private void DmsInvalidated(Guid entityGuid)
        {
            m_entityDictionary.TryGetValue(entityGuid, out DMS dms);
            if (dms != null)
            {
                UpdateDms(entityGuid, dms);
            }
        }

        /// <summary>
        /// Reads the snapshot, not the working map. The set holds each FontGuid once.
        /// </summary>
        public HashSet<Guid> GetUsedFonts()
        {
            var fonts = new HashSet<Guid>();
            foreach (KeyValuePair<Guid, DMS> dms in EntityDictionary)
            {
                if (!fonts.Contains(dms.Value.Configuration.FontGuid))
                {
                    fonts.Add(dms.Value.Configuration.FontGuid);
                }
            }

            return fonts;
        }

        /// <summary>
        /// Returns an empty list when there are no signs, when any sign lacks font support, or when
        /// no font appears on every sign. Fonts are keyed by index, name and version, and ranged or
        /// zero-height entries are skipped. For example, with 3 signs a key counted 3 times is
        /// common, and its fonts are then read from the first sign.
        /// </summary>
        public IEnumerable<DMSComms.Font> GetCommonFonts()
        {
            if (!EntityDictionary.Any())
            {
                return new List<DMSComms.Font>();
            }
                                
            List<DMS> dmss = EntityDictionary.Values.ToList();
            Dictionary<string, FontCounter> counterById = new Dictionary<string, FontCounter>();
            foreach (DMS dms in dmss)
            {
                if (!dms.Configuration.SupportsFont)
                {
                    return new List<DMSComms.Font>();
                }
                foreach (var fontEntry in dms.GetFontList())
                {
                    if (fontEntry.FontStatus != DMSComms.FontStatus.FSRanged && fontEntry.FontHeight != 0)
                    {
                        string id = $"{fontEntry.FontIndex}-{fontEntry.FontName}-{fontEntry.FontVersionID}";
                        if (counterById.TryGetValue(id, out var counter))
                        {
                            counter.Increment();
                        }
                        else
                        {
                            counterById.Add(id, new FontCounter(fontEntry));
                        }
                    }
                }
            }
            // Lazy; it is evaluated once by Any and again inside GetFonts.
            var commonFonts = counterById.Values.Where(x => x.Count == dmss.Count).Select(x => x.FontEntry);
            if (!commonFonts.Any())
            {
                return new List<DMSComms.Font>();
            }
            return GetFonts(dmss.First(), commonFonts);
        }

        /// <summary>
        /// Fetches each font by index from the given sign. A fetch that throws is skipped, so the
        /// result can be shorter than the input.
        /// </summary>
        private IEnumerable<DMSComms.Font> GetFonts(DMS sourceDms, IEnumerable<DMSComms.FontEntry> fontEntries)
        {
            var fonts = new List<DMSComms.Font>();

            foreach (var font in fontEntries)
            {
                try
                {
                    fonts.Add(sourceDms.GetFontForSign(font.FontIndex));
                }
                catch (Exception)
                {

                }
            }

            return fonts;
        }

        /// <summary>
        /// Subscriptions are ended only when disposing. Licenses for the current map count are
        /// released on both the Dispose and finalizer paths, and the flag stops a second run.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed)
            {
                return;
            }
            if (disposing)
            {
                foreach (IDisposable d in m_disposables)
                {
                    d?.Dispose();
                }
                m_disposables.Clear();
            }
            ITSLicenseManager.ReleaseLicenses(m_engine.LicenseManager, Constants.DmsEntityTypeIdentifier, typeof(DMS), m_entityDictionary.Count);
            m_disposed = true;
        }

        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs only if Dispose was not called, since Dispose suppresses finalisation.
        /// </summary>
        ~EntityManager()
        {
            Dispose(disposing: false);
        }
    }
}
