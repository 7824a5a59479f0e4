// Stand-in for the platform SDK (Lantedor.Sdk): the base of everything the engine holds.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk.Entities
{
    /// <summary>
    /// Properties that can change are kept by name; once the entity is in an engine, each change
    /// is reported to it (EntitiesInvalidated) and undone if its transaction is rolled back.
    /// </summary>
    public abstract class Entity
    {
        private readonly Dictionary<string, object> m_values = new Dictionary<string, object>();

        protected Entity(Guid guid, EntityType entityType)
        {
            Guid = guid;
            EntityType = entityType;
        }

        public Guid Guid { get; }

        public EntityType EntityType { get; }

        public string Name
        {
            get => GetValue<string>(nameof(Name));
            set => SetValue(nameof(Name), value);
        }

        /// <summary>
        /// The engine holding the entity; null until it is added.
        /// </summary>
        internal Engine Engine { get; set; }

        protected T GetValue<T>(string name)
        {
            lock (m_values)
            {
                return m_values.TryGetValue(name, out var value) ? (T)value : default(T);
            }
        }

        protected void SetValue<T>(string name, T value)
        {
            bool hadValue;
            object oldValue;
            lock (m_values)
            {
                hadValue = m_values.TryGetValue(name, out oldValue);
                m_values[name] = value;
            }

            Engine?.OnEntityChanged(this, () =>
            {
                lock (m_values)
                {
                    if (hadValue)
                        m_values[name] = oldValue;
                    else
                        m_values.Remove(name);
                }
            });
        }
    }
}
