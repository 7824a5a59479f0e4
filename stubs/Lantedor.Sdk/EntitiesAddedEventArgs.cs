// Stand-in for the platform SDK (Lantedor.Sdk): what the EntitiesAdded event hands its subscribers.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk
{
    public class EntitiesAddedEventArgs : EventArgs
    {
        internal EntitiesAddedEventArgs(IList<EntityUpdateInfo> entities)
        {
            Entities = entities;
        }

        public IList<EntityUpdateInfo> Entities { get; }
    }
}
