// Stand-in for the platform SDK (Lantedor.Sdk): what the EntitiesRemoved event hands its subscribers.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk
{
    public class EntitiesRemovedEventArgs : EventArgs
    {
        internal EntitiesRemovedEventArgs(IList<EntityUpdateInfo> entities)
        {
            Entities = entities;
        }

        public IList<EntityUpdateInfo> Entities { get; }
    }
}
