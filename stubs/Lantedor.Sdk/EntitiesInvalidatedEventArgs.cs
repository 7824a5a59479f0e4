// Stand-in for the platform SDK (Lantedor.Sdk): what the EntitiesInvalidated event hands its subscribers.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk
{
    public class EntitiesInvalidatedEventArgs : EventArgs
    {
        internal EntitiesInvalidatedEventArgs(IList<EntityUpdateInfo> entities)
        {
            Entities = entities;
        }

        public IList<EntityUpdateInfo> Entities { get; }
    }
}
