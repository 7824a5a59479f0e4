// Stand-in for the platform SDK (Lantedor.Sdk): what IEngine.EventReceived hands its subscribers.
using System;

namespace Lantedor.Sdk
{
    public class EventReceivedEventArgs : EventArgs
    {
        public EventReceivedEventArgs(EventType eventType, Guid sourceGuid)
        {
            EventType = eventType;
            SourceGuid = sourceGuid;
        }

        public EventType EventType { get; }

        /// <summary>
        /// The entity the event was raised on.
        /// </summary>
        public Guid SourceGuid { get; }
    }

    public class CustomEventReceivedEventArgs : EventReceivedEventArgs
    {
        public CustomEventReceivedEventArgs(Guid sourceGuid, int customEventId, string message)
            : base(EventType.CustomEvent, sourceGuid)
        {
            CustomEventId = customEventId;
            Message = message;
        }

        public int CustomEventId { get; }

        public string Message { get; }
    }
}
