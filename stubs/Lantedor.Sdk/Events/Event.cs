// Stand-in for the platform SDK (Lantedor.Sdk): an event raised on an entity.
using System;
using Lantedor.Sdk.Entities.CustomEvents;

namespace Lantedor.Sdk.Events
{
    public class Event
    {
        public Event(EventType eventType, Guid sourceGuid)
        {
            EventType = eventType;
            SourceGuid = sourceGuid;
        }

        public EventType EventType { get; }

        public Guid SourceGuid { get; }
    }

    /// <summary>
    /// One occurrence of a custom event, carrying a message.
    /// </summary>
    public class CustomEventInstance : Event
    {
        public CustomEventInstance(Guid sourceGuid) : base(EventType.CustomEvent, sourceGuid)
        {
        }

        public CustomEventId Id { get; set; }

        /// <summary>
        /// The entity the event was raised on.
        /// </summary>
        public Guid SourceEntity => SourceGuid;

        /// <summary>
        /// Groups instances of one kind of event.
        /// </summary>
        public Guid GroupId { get; set; }

        public string Message { get; set; }
    }
}
