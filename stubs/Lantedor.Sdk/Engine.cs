// Stand-in for the platform SDK (Lantedor.Sdk): an in-memory engine in place of the platform's.
using System;
using System.Collections.Concurrent;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk
{
    /// <summary>
    /// Holds the entities in memory and delivers raised events to EventReceived at once, on the
    /// raising thread. It starts with the system configuration entity, as the platform always has one.
    /// </summary>
    public class Engine : IEngine
    {
        private readonly ConcurrentDictionary<Guid, Entity> m_entities = new ConcurrentDictionary<Guid, Entity>();

        public Engine()
        {
            ActionManager = new ActionManager(this);
            var system = new SystemConfiguration();
            m_entities[system.Guid] = system;
        }

        public ActionManager ActionManager { get; }

        public event EventHandler<EventReceivedEventArgs> EventReceived;

        public Entity GetEntity(Guid entityGuid)
        {
            return m_entities.TryGetValue(entityGuid, out var entity) ? entity : null;
        }

        internal void OnEventReceived(EventReceivedEventArgs args)
        {
            EventReceived?.Invoke(this, args);
        }
    }
}
