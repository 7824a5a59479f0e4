// Stand-in for the platform SDK (Lantedor.Sdk): the custom event configuration, kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Sdk.Entities.CustomEvents
{
    /// <summary>
    /// Holds the custom events defined on the system, each with a unique id and a unique name.
    /// </summary>
    public class CustomEventService
    {
        private readonly object m_lock = new object();
        private readonly List<CustomEvent> m_events = new List<CustomEvent>();
        private readonly Entity m_owner;

        internal CustomEventService(Entity owner)
        {
            m_owner = owner;
        }

        public bool Contains(int id)
        {
            lock (m_lock)
            {
                return m_events.Any(e => e.Id == id);
            }
        }

        public CustomEventBuilder CreateCustomEventBuilder()
        {
            return new CustomEventBuilder();
        }

        /// <summary>
        /// Throws CustomEventNotFoundException when no custom event has that name.
        /// </summary>
        public CustomEvent GetCustomEvent(string name)
        {
            lock (m_lock)
            {
                return m_events.FirstOrDefault(e => e.Name == name)
                    ?? throw new CustomEventNotFoundException(name);
            }
        }

        /// <summary>
        /// An event built without an id gets the next free one. Fails when the id or the name is
        /// already taken. A rollback of the engine's open transaction takes it out again.
        /// </summary>
        public AddCustomEventResult Add(CustomEvent customEvent)
        {
            if (customEvent == null)
                throw new ArgumentNullException(nameof(customEvent));

            lock (m_lock)
            {
                if (m_events.Any(e => e.Name == customEvent.Name || e.Id == customEvent.Id))
                    return new AddCustomEventResult(false, customEvent.Id);

                if (customEvent.Id == 0)
                    customEvent.Id = m_events.Count == 0 ? 1 : m_events.Max(e => e.Id) + 1;
                m_events.Add(customEvent);
            }

            m_owner.Engine?.TransactionManager.Record(() =>
            {
                lock (m_lock)
                {
                    m_events.Remove(customEvent);
                }
            }, () => { });
            return new AddCustomEventResult(true, customEvent.Id);
        }
    }

    public class CustomEvent
    {
        public int Id { get; internal set; }

        public string Name { get; internal set; }

        /// <summary>
        /// The kind of entity the event is raised on.
        /// </summary>
        public EntityType EntityType { get; internal set; }
    }

    public class CustomEventBuilder
    {
        private int m_id;
        private string m_name;
        private EntityType m_entityType;

        /// <summary>
        /// Without an id the service gives the event the next free one.
        /// </summary>
        public void SetId(int id)
        {
            m_id = id;
        }

        public void SetName(string name)
        {
            m_name = name;
        }

        public void SetEntityType(EntityType entityType)
        {
            m_entityType = entityType;
        }

        public CustomEvent Build()
        {
            return new CustomEvent { Id = m_id, Name = m_name, EntityType = m_entityType };
        }
    }

    public class AddCustomEventResult
    {
        public AddCustomEventResult(bool success, int id)
        {
            Success = success;
            Id = id;
        }

        public bool Success { get; }

        public int Id { get; }
    }

    public class CustomEventNotFoundException : Exception
    {
        public CustomEventNotFoundException(string name) : base($"Custom event '{name}' not found.")
        {
        }
    }

    /// <summary>
    /// Names which custom event an instance is.
    /// </summary>
    public struct CustomEventId
    {
        public CustomEventId(int value)
        {
            Value = value;
        }

        public int Value { get; }
    }
}
