// Stand-in for the platform SDK (Lantedor.Sdk): what the EntitiesRemoved event hands its subscribers.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk
{
    public class EntitiesRemovedEventArgs : EventArgs
    {
        internal EntitiesRemovedEventArgs(IList<EntityUpdateInfo> entities, bool isLocalUpdate)
        {
            Entities = entities;
            IsLocalUpdate = isLocalUpdate;
        }

        public IList<EntityUpdateInfo> Entities { get; }

        /// <summary>
        /// True when the change was made through this engine's QueueUpdate, i.e. by the plug-in.
        /// </summary>
        public bool IsLocalUpdate { get; }
    }
}
