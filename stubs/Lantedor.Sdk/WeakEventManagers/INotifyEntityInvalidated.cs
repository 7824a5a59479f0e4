// Stand-in for the platform SDK (Lantedor.Sdk): a source of entity-changed events.
using System;

namespace Lantedor.Sdk.WeakEventManagers
{
    public interface INotifyEntityInvalidated
    {
        /// <summary>
        /// Raised when properties of entities change.
        /// </summary>
        event EventHandler<EntitiesInvalidatedEventArgs> EntitiesInvalidated;
    }
}
