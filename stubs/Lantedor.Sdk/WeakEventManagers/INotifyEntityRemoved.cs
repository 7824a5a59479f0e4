// Stand-in for the platform SDK (Lantedor.Sdk): a source of entity-removed events.
using System;

namespace Lantedor.Sdk.WeakEventManagers
{
    public interface INotifyEntityRemoved
    {
        /// <summary>
        /// Raised when entities leave the system.
        /// </summary>
        event EventHandler<EntitiesRemovedEventArgs> EntitiesRemoved;
    }
}
