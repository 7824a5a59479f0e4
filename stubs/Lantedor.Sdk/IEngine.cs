// Stand-in for the platform SDK (Lantedor.Sdk): the engine a plug-in talks to.
using System;
using System.Collections.Generic;
using Lantedor.Sdk.Entities;
using Lantedor.Sdk.WeakEventManagers;

namespace Lantedor.Sdk
{
    /// <summary>
    /// The platform as a plug-in sees it: its entities, its actions and the events it delivers.
    /// </summary>
    public interface IEngine : INotifyEntityInvalidated, INotifyEntityRemoved
    {
        ActionManager ActionManager { get; }

        LicenseManager LicenseManager { get; }

        ReportManager ReportManager { get; }

        RequestManager RequestManager { get; }

        TransactionManager TransactionManager { get; }

        SecurityManager SecurityManager { get; }

        Alarms.AlarmManager AlarmManager { get; }

        /// <summary>
        /// The user the client is logged on as.
        /// </summary>
        User LoggedUser { get; }

        /// <summary>
        /// Raised for every event the platform delivers, including those a plug-in raises itself.
        /// </summary>
        event EventHandler<EventReceivedEventArgs> EventReceived;

        /// <summary>
        /// Raised when entities join the system (at the commit when a transaction is open).
        /// </summary>
        event EventHandler<EntitiesAddedEventArgs> EntitiesAdded;

        /// <summary>
        /// Returns null when no entity has that guid.
        /// </summary>
        Entity GetEntity(Guid entityGuid);

        /// <summary>
        /// Every entity of that kind the system holds.
        /// </summary>
        IList<Entity> GetEntities(EntityType entityType);

        /// <summary>
        /// Creates a new entity of that kind, with a new guid, and adds it to the system.
        /// </summary>
        Entity CreateEntity(string name, EntityType entityType);

        /// <summary>
        /// Runs a change to entities on the engine, in the order the changes were queued.
        /// </summary>
        void QueueUpdate(Action update);

        /// <summary>
        /// QueueUpdate, returning once the update has run.
        /// </summary>
        void QueueUpdateAndWait(Action update);

        /// <summary>
        /// Lets every event through to this client again.
        /// </summary>
        void ClearEventFilter();

        CustomEntity CreateCustomEntity(string name, Guid customEntityType);

        /// <summary>
        /// False when no entity has that guid.
        /// </summary>
        bool DeleteEntity(Guid entityGuid);
    }
}
