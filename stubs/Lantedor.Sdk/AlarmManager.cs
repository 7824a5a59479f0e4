// Stand-in for the platform SDK (Lantedor.Sdk): the active alarms, kept in memory. Triggering and
// acknowledging raise AlarmTriggered and AlarmAcknowledged on the engine, with the alarm as source.
using System;
using System.Collections.Generic;
using System.Data;

namespace Lantedor.Sdk.Alarms
{
    public class AlarmManager
    {
        /// <summary>
        /// The platform's active-alarm table holds the dynamic context in column 16; the columns
        /// between the trigger time and it are fields the stand-in does not keep and stay empty.
        /// </summary>
        private const int ContextColumn = 16;

        private readonly Engine m_engine;
        private readonly List<AlarmEvent> m_active = new List<AlarmEvent>();
        private int m_lastInstanceId;

        internal AlarmManager(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// A new active instance of the alarm, raised by sourceGuid; returns its instance id.
        /// </summary>
        public int TriggerAlarm(Guid alarmGuid, Guid sourceGuid, DynamicAlarmContent content)
        {
            AlarmEvent alarmEvent;
            lock (m_active)
            {
                alarmEvent = new AlarmEvent(++m_lastInstanceId, alarmGuid, sourceGuid, content ?? new DynamicAlarmContent(string.Empty));
                m_active.Add(alarmEvent);
            }

            m_engine.OnEventReceived(new AlarmTriggeredRoutableEventArgs(alarmGuid, alarmEvent));
            return alarmEvent.InstanceId;
        }

        /// <summary>
        /// False when no active instance of that alarm has the id.
        /// </summary>
        public bool AcknowledgeAlarm(int instanceId, Guid alarmGuid, AcknowledgementType type)
        {
            lock (m_active)
            {
                var alarmEvent = m_active.Find(a => a.InstanceId == instanceId && a.AlarmGuid == alarmGuid);
                if (alarmEvent == null)
                    return false;

                m_active.Remove(alarmEvent);
            }

            m_engine.OnEventReceived(new EventReceivedEventArgs(EventType.AlarmAcknowledged, alarmGuid));
            return true;
        }

        /// <summary>
        /// One row per active instance: 0 instance id, 1 alarm, 2 source entity, 3 trigger time
        /// (UTC), 16 dynamic context.
        /// </summary>
        public DataTable GetActiveAlarms()
        {
            var table = new DataTable("ActiveAlarms");
            table.Columns.Add("InstanceId", typeof(int));
            table.Columns.Add("Alarm", typeof(Guid));
            table.Columns.Add("SourceEntity", typeof(Guid));
            table.Columns.Add("TriggerTimeUtc", typeof(DateTime));
            while (table.Columns.Count < ContextColumn)
                table.Columns.Add("Unused" + table.Columns.Count, typeof(string));
            table.Columns.Add("DynamicContext", typeof(string));

            lock (m_active)
            {
                foreach (var alarmEvent in m_active)
                {
                    var row = table.NewRow();
                    row[0] = alarmEvent.InstanceId;
                    row[1] = alarmEvent.AlarmGuid;
                    row[2] = alarmEvent.SourceGuid;
                    row[3] = alarmEvent.TriggerTimeUtc;
                    row[ContextColumn] = alarmEvent.DynamicAlarmContent.Context;
                    table.Rows.Add(row);
                }
            }

            return table;
        }
    }
}

namespace Lantedor.Sdk
{
    public enum AcknowledgementType
    {
        Acknowledge,
        Nack
    }

    /// <summary>
    /// Text the source adds to one instance of an alarm.
    /// </summary>
    public class DynamicAlarmContent
    {
        public DynamicAlarmContent(string context)
        {
            Context = context;
        }

        public string Context { get; }
    }

    /// <summary>
    /// One triggered instance of an alarm.
    /// </summary>
    public class AlarmEvent
    {
        internal AlarmEvent(int instanceId, Guid alarmGuid, Guid sourceGuid, DynamicAlarmContent content)
        {
            InstanceId = instanceId;
            AlarmGuid = alarmGuid;
            SourceGuid = sourceGuid;
            DynamicAlarmContent = content;
        }

        public int InstanceId { get; }

        /// <summary>
        /// The entity that raised the alarm.
        /// </summary>
        public Guid SourceGuid { get; }

        public DynamicAlarmContent DynamicAlarmContent { get; }

        internal Guid AlarmGuid { get; }

        internal DateTime TriggerTimeUtc { get; } = DateTime.UtcNow;
    }

    /// <summary>
    /// EventReceived for a triggered alarm: SourceGuid is the alarm, AlarmEvent the instance.
    /// </summary>
    public class AlarmTriggeredRoutableEventArgs : EventReceivedEventArgs
    {
        public AlarmTriggeredRoutableEventArgs(Guid alarmGuid, AlarmEvent alarmEvent)
            : base(EventType.AlarmTriggered, alarmGuid)
        {
            AlarmEvent = alarmEvent;
        }

        public AlarmEvent AlarmEvent { get; }
    }
}
