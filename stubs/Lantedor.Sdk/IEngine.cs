// Stand-in for the platform SDK (Lantedor.Sdk): the engine a plug-in talks to.
using System;
using Lantedor.Sdk.Entities;

namespace Lantedor.Sdk
{
    /// <summary>
    /// The platform as a plug-in sees it: its entities, its actions and the events it delivers.
    /// </summary>
    public interface IEngine
    {
        ActionManager ActionManager { get; }

        /// <summary>
        /// Raised for every event the platform delivers, including those a plug-in raises itself.
        /// </summary>
        event EventHandler<EventReceivedEventArgs> EventReceived;

        /// <summary>
        /// Returns null when no entity has that guid.
        /// </summary>
        Entity GetEntity(Guid entityGuid);
    }
}
