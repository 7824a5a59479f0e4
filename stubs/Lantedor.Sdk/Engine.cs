// Stand-in for the platform SDK (Lantedor.Sdk): an in-memory engine in place of the platform's.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Sdk.Alarms;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk
{
    /// <summary>
    /// Holds the entities in memory and delivers raised events to their subscribers at once, on
    /// the raising thread. It starts with the system configuration entity, as the platform always
    /// has one. The host adds the other entities (roles, parking zones, custom entities) with
    /// AddEntity; changing an entity's properties raises EntitiesInvalidated for it.
    /// </summary>
    public class Engine : IEngine
    {
        private readonly ConcurrentDictionary<Guid, Entity> m_entities = new ConcurrentDictionary<Guid, Entity>();
        private readonly object m_updateLock = new object();

        /// <summary>
        /// How many QueueUpdate calls the current thread is in: changes made there are local.
        /// </summary>
        [ThreadStatic]
        private static int t_localUpdates;

        public Engine()
        {
            ActionManager = new ActionManager(this);
            ReportManager = new ReportManager(this);
            TransactionManager = new TransactionManager();
            AlarmManager = new AlarmManager(this);
            AddEntity(new SystemConfiguration());
            LoggedUser = new User("Admin");
            AddEntity(LoggedUser);
        }

        public ActionManager ActionManager { get; }

        public LicenseManager LicenseManager { get; } = new LicenseManager();

        public ReportManager ReportManager { get; }

        public AlarmManager AlarmManager { get; }

        /// <summary>
        /// The user the engine is logged on as.
        /// </summary>
        public User LoggedUser { get; }

        public RequestManager RequestManager { get; } = new RequestManager();

        public TransactionManager TransactionManager { get; }

        public SecurityManager SecurityManager { get; } = new SecurityManager();

        public event EventHandler<EventReceivedEventArgs> EventReceived;

        public event EventHandler<EntitiesAddedEventArgs> EntitiesAdded;

        public event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;

        public event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;

        public Entity GetEntity(Guid entityGuid)
        {
            return m_entities.TryGetValue(entityGuid, out var entity) ? entity : null;
        }

        public IList<Entity> GetEntities(EntityType entityType)
        {
            return m_entities.Values.Where(e => e.EntityType == entityType).ToList();
        }

        /// <summary>
        /// Alarms are the kind of entity a plug-in creates here; the host adds the others itself.
        /// </summary>
        public Entity CreateEntity(string name, EntityType entityType)
        {
            if (entityType != EntityType.Alarm)
                throw new NotSupportedException($"Entities of type {entityType} are added by the host.");

            var alarm = new Alarm(name);
            AddEntity(alarm);
            return alarm;
        }

        /// <summary>
        /// Runs the update at once on the calling thread; updates from several threads run one at
        /// a time.
        /// </summary>
        public void QueueUpdate(Action update)
        {
            lock (m_updateLock)
            {
                t_localUpdates++;
                try
                {
                    update();
                }
                finally
                {
                    t_localUpdates--;
                }
            }
        }

        /// <summary>
        /// QueueUpdate already runs the update before it returns.
        /// </summary>
        public void QueueUpdateAndWait(Action update)
        {
            QueueUpdate(update);
        }

        /// <summary>
        /// The stand-in filters no event, so there is nothing to clear.
        /// </summary>
        public void ClearEventFilter()
        {
        }

        /// <summary>
        /// A new entity of the plug-in's kind customEntityType, added to the system.
        /// </summary>
        public CustomEntity CreateCustomEntity(string name, Guid customEntityType)
        {
            var entity = new CustomEntity(name, customEntityType);
            AddEntity(entity);
            return entity;
        }

        public bool DeleteEntity(Guid entityGuid)
        {
            return RemoveEntity(entityGuid);
        }

        /// <summary>
        /// The host's side: adds an entity to the system and raises EntitiesAdded.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (!m_entities.TryAdd(entity.Guid, entity))
                throw new InvalidOperationException($"An entity with guid {entity.Guid} already exists.");

            entity.Engine = this;
            TransactionManager.Record(() => m_entities.TryRemove(entity.Guid, out _),
                () => EntitiesAdded?.Invoke(this, new EntitiesAddedEventArgs(new[] { new EntityUpdateInfo(entity) })));
        }

        /// <summary>
        /// The host's side: takes an entity out of the system and raises EntitiesRemoved.
        /// </summary>
        public bool RemoveEntity(Guid entityGuid)
        {
            if (!m_entities.TryRemove(entityGuid, out var entity))
                return false;

            var isLocal = t_localUpdates > 0;
            TransactionManager.Record(() => m_entities.TryAdd(entity.Guid, entity),
                () => EntitiesRemoved?.Invoke(this, new EntitiesRemovedEventArgs(new[] { new EntityUpdateInfo(entity) }, isLocal)));
            return true;
        }

        internal IEnumerable<Entity> GetAllEntities()
        {
            return m_entities.Values;
        }

        /// <summary>
        /// Called by an entity whose property changed; undo puts the old value back on rollback.
        /// </summary>
        internal void OnEntityChanged(Entity entity, Action undo)
        {
            var isLocal = t_localUpdates > 0;
            TransactionManager.Record(undo,
                () => EntitiesInvalidated?.Invoke(this, new EntitiesInvalidatedEventArgs(new[] { new EntityUpdateInfo(entity) }, isLocal)));
        }

        internal void OnEventReceived(EventReceivedEventArgs args)
        {
            EventReceived?.Invoke(this, args);
        }
    }
}
