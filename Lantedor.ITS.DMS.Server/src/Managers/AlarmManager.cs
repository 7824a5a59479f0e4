/*
 * Raises platform alarms for signs and tracks the active alarm instances for the
 * blacklisted-message alarm. It keeps a per-entity cache of those instances. The cache is rebuilt
 * from the engine's active-alarm table when the configuration changes and after acknowledge or
 * reset events from that alarm. It is patched in place when a trigger event arrives. All cache
 * writes run on one event-loop thread, and other threads read a freshly copied dictionary.
 * UpdateConfiguration must run before either Raise method, because both dereference the
 * configuration without a null check.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Data;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Xml.Serialization;
using Common.Logging;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Persistence;
using Lantedor.ITS.DMS.Persistence.Extensions;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.Events;
using Lantedor.Sdk.Queries;

namespace Lantedor.ITS.DMS.Server.Managers
{
    using Contracts;
    using DMSComms;
    using global::System.Reactive.Disposables;

    public class AlarmManager : IAlarmManager
    {
        #region Fields
        static readonly ILog m_logger = LogManager.GetLogger(typeof(AlarmManager)); // Logger
        /// <summary>
        /// Null until UpdateConfiguration is called; the event filters test for null, so events
        /// arriving before then are ignored.
        /// </summary>
        PluginConfiguration m_pluginConfiguration;

        private readonly IEngine m_engine; // Interface object for communicating with SDK.
        /// <summary>
        /// Working cache of blacklisted alarm instances keyed by entity guid, written only from
        /// work running on m_scheduler.
        /// </summary>
        private Dictionary<Guid, RaisedAlarm> m_blackListedDictionary = new Dictionary<Guid, RaisedAlarm>();
        /// <summary>
        /// Replaced by a new copy after every change to the working cache, so RaiseBlackListedAlarm
        /// never reads a dictionary that is half-updated; the RaisedAlarm objects inside are the
        /// same references as in the working cache.
        /// </summary>
        private Dictionary<Guid, RaisedAlarm> BlackListedDictionary = new Dictionary<Guid, RaisedAlarm>();
        private Boolean m_disposed;
        private readonly List<IDisposable> m_disposables = new List<IDisposable>();
        private readonly IScheduler m_scheduler;
        #endregion

        #region Constructors

        public AlarmManager(IEngine engine)
        {
            m_engine = engine;
            // EventLoopScheduler runs every scheduled action on one dedicated thread in order,
            // which serializes all cache updates.
            m_scheduler = new EventLoopScheduler();
            // Catch logs any exception thrown by scheduled work and returns true to mark it
            // handled, so one failing reload does not stop later work on the loop.
            m_scheduler = m_scheduler.Catch<Exception>(e =>
            {
                m_logger.Error("Exception caught in AlarmManager's scheduler.", e);
                return true;
            });
            
            SubscribeEvents();
        }

        void SubscribeEvents()
        {
            // Acknowledge, reset and event type 2385 from the blacklisted alarm source each lead
            // to a full reload of the cache.
            m_disposables.Add(Observable
                .FromEventPattern<EventReceivedEventArgs>(x => m_engine.EventReceived += x, x => m_engine.EventReceived -= x)
                .Where(x => m_pluginConfiguration != null && x.EventArgs.SourceGuid == m_pluginConfiguration.DmsBlackListedAlarmGuid && (x.EventArgs.EventType == EventType.AlarmAcknowledged || x.EventArgs.EventType == EventType.AlarmResetStateEvent || x.EventArgs.EventType == (EventType)2385))
                .ObserveOn(m_scheduler)
                .Subscribe(x => AlarmAcknowledged(x.Sender, x.EventArgs)));

            // Trigger events from the same source only patch the cache entry with the new instance
            // id and context.
            m_disposables.Add(Observable
                .FromEventPattern<EventReceivedEventArgs>(x => m_engine.EventReceived += x, x => m_engine.EventReceived -= x)
                .Where(x => m_pluginConfiguration != null && x.EventArgs.SourceGuid == m_pluginConfiguration.DmsBlackListedAlarmGuid && x.EventArgs.EventType == EventType.AlarmTriggered)
                .ObserveOn(m_scheduler)
                .Subscribe(x => UpdateAlarmInstanceId(x.Sender, x.EventArgs)));
        }

        private void UpdateAlarmInstanceId(object objSender, EventReceivedEventArgs e)
        {
            // The cast result is used without a null check, so this relies on AlarmTriggered
            // events arriving as AlarmTriggeredRoutableEventArgs.
            AlarmTriggeredRoutableEventArgs alarmEvent = e as AlarmTriggeredRoutableEventArgs;
            Guid alarmGuid = alarmEvent.AlarmEvent.SourceGuid;
            int instanceId = alarmEvent.AlarmEvent.InstanceId;
            string alarmContext = alarmEvent.AlarmEvent.DynamicAlarmContent.Context;
            RaisedAlarm blackListedAlarm;
            // An existing entry is changed in place; otherwise a new one is added. Either way the
            // readable copy is then republished.
            if (m_blackListedDictionary.TryGetValue(alarmGuid, out blackListedAlarm))
            {
                blackListedAlarm.Id = instanceId;
                blackListedAlarm.Context = alarmContext;
                BlackListedDictionary = new Dictionary<Guid, RaisedAlarm>(m_blackListedDictionary);
            }
            else
            {
                blackListedAlarm = new RaisedAlarm() { Context = alarmContext, Id = instanceId };
                m_blackListedDictionary.Add(alarmGuid, blackListedAlarm);
                BlackListedDictionary = new Dictionary<Guid, RaisedAlarm>(m_blackListedDictionary);
            }
        }

        void AlarmAcknowledged(object objSender, EventReceivedEventArgs e)
        {
            // Queued as a separate work item on the same loop rather than run inline in this
            // handler.
            m_scheduler.Schedule(GetActiveBlackListedAlarms);
        }

        private Dictionary<Guid, RaisedAlarm> GetActiveDmsAlarms(Guid alarmGuid)
        {
            // Scans all active alarms and keeps those whose column 1 equals alarmGuid, reading the
            // id, entity guid and context from columns 0, 2 and 16. Only the first row per entity
            // is kept: if rows for entity E with ids 5 and then 9 appear in that order, E maps to
            // id 5.
            Dictionary<Guid, RaisedAlarm> raisedAlarms = new Dictionary<Guid, RaisedAlarm>();
            DataTable resultset = m_engine.AlarmManager.GetActiveAlarms();
            foreach (DataRow row in resultset.Rows)
            {
                if ((Guid)row[1] != alarmGuid) continue;
                int id = (int)row[0];
                Guid entityGuid = (Guid)row[2];
                string context = (string)row[16];
                if (!raisedAlarms.ContainsKey(entityGuid))
                {
                    raisedAlarms.Add(entityGuid, new RaisedAlarm() { Context = context, Id = id });
                }
            }

            return raisedAlarms;
        }

        public void UpdateConfiguration(PluginConfiguration pluginConfiguration)
        {
            m_pluginConfiguration = pluginConfiguration;
            m_scheduler.Schedule(GetActiveBlackListedAlarms);
        }

        private void GetActiveBlackListedAlarms()
        {
            // The whole cache is replaced, so alarms that are no longer active drop out.
            m_blackListedDictionary = GetActiveDmsAlarms(m_pluginConfiguration.DmsBlackListedAlarmGuid);
            BlackListedDictionary = new Dictionary<Guid, RaisedAlarm>(m_blackListedDictionary);
        }

        public void RaiseHardwareAlarm(DMS sign, string alarmText)
        {
            if (sign == null)
            {
                throw new ArgumentNullException(nameof(sign));
            }

            // An empty guid turns the hardware-status alarm off.
            if (m_pluginConfiguration.DmsHsStatusAlarmGuid == Guid.Empty)
            {
                return; // hs status alarm not configured
            }

            Guid alarmGuid = m_pluginConfiguration.DmsHsStatusAlarmGuid;
            m_logger.Warn("Sign " + sign.Configuration.Location + " reported hardware errors: " + alarmText);
            
            // -1 means the sign has no recorded instance; otherwise the earlier instance is
            // acknowledged before a new one is triggered.
            if (sign.AlarmInstanceId != -1)
            {
                //acknowledge alarm
                AcknowledgeAlarm(sign.AlarmInstanceId, alarmGuid, $"Could not acknowledge alarm for dms: {sign.Id}");
            }

            TriggerAlarm(alarmGuid, sign.Id, alarmText);
        }

        public void RaiseBlackListedAlarm(DMSMessage msg, Guid entityGuid)
        {
            if (msg == null)
            {
                throw new ArgumentNullException(nameof(msg));
            }

            if (m_pluginConfiguration.DmsBlackListedAlarmGuid == Guid.Empty)
            {
                return; // black listed alarm not configured
            }

            Guid alarmGuid = m_pluginConfiguration.DmsBlackListedAlarmGuid;
            m_logger.Warn("Message " + msg.Multi + " has a black listed phrase.");
          
            RaisedAlarm raisedAlarm;
            // For example, a Multi of "ABC" gives the context "ABC is blacklisted.", which is
            // compared with the cached context.
            String alarmText = msg.Multi + " is blacklisted.";
            // An identical context returns without action. A different one acknowledges the old
            // instance, then triggers a new one.
            if (BlackListedDictionary.TryGetValue(entityGuid, out raisedAlarm))
            {
                if (raisedAlarm.Context != alarmText)
                {
                    //acknowledge alarm
                    AcknowledgeAlarm(raisedAlarm.Id, alarmGuid, $"Could not acknowledge alarm for dmb: {entityGuid}");   
                }
                else
                {
                    // same alarm found, no changes.
                    return;
                }
            }
            else
            {
                // The new entry is not stored in either dictionary here; UpdateAlarmInstanceId
                // adds entries when a trigger event from the blacklisted source arrives.
                raisedAlarm = new RaisedAlarm();
            }

            raisedAlarm.Context = alarmText;
            // For a cached entry this writes to the object shared by both dictionaries, so the new
            // id and context are visible at once.
            raisedAlarm.Id = TriggerAlarm(alarmGuid, entityGuid, raisedAlarm.Context);
        }

        private void AcknowledgeAlarm(int instanceId, Guid alarmGuid, string failMsg)
        {
            // A failed acknowledgement is only logged, and the caller goes on to trigger the new
            // alarm anyway.
            if (!m_engine.AlarmManager.AcknowledgeAlarm(instanceId, alarmGuid, AcknowledgementType.Acknowledge))
            {
                m_logger.Warn(failMsg);
            }
        }

        private int TriggerAlarm(Guid alarmGuid, Guid entityGuid, string context)
        {
            // Returns the instance id the engine assigns, which callers store as the alarm's Id.
            return m_engine.AlarmManager.TriggerAlarm(alarmGuid, entityGuid, new DynamicAlarmContent(context));
        }
        #endregion
        
        #region Disposal methods

        /// <summary>
        /// Releases unmanaged resources and performs other cleanup operations before the
        /// <see cref="AlarmManager"/> is reclaimed by garbage collection.
        /// </summary>
        ~AlarmManager()
        {
            // Finalizer calls Dispose(false)
            Dispose(false);
        }
        
        public void Dispose()
        {
            // Dispose of unmanaged resources as well as of managed ones.
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Idempotent through m_disposed. Only an explicit Dispose call disposes the event
        /// subscriptions, which detaches the handlers from m_engine; the finalizer path leaves
        /// managed objects alone.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            // If disposed is true, exit
            if (m_disposed) return;

            if (disposing)
            {
                foreach (var @event in m_disposables)
                {
                    @event?.Dispose();
                }
                m_disposables.Clear();
            }

            m_disposed = true;
        }
        #endregion
    }
}
