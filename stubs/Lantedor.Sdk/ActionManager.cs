// Stand-in for the platform SDK (Lantedor.Sdk): builds and raises events on the in-memory engine.
using System;
using Lantedor.Sdk.Events;

namespace Lantedor.Sdk
{
    public class ActionManager
    {
        private readonly Engine m_engine;

        internal ActionManager(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// Raised with each message sent to a user: the user's guid and the text.
        /// </summary>
        public event Action<Guid, string> MessageSent;

        /// <summary>
        /// Pops a message up for the user.
        /// </summary>
        public void SendMessage(Guid recipient, string message)
        {
            MessageSent?.Invoke(recipient, message);
        }

        /// <summary>
        /// A custom event comes back as a CustomEventInstance, ready for its id and message.
        /// </summary>
        public Event BuildEvent(EventType eventType, Guid sourceGuid)
        {
            return eventType == EventType.CustomEvent
                ? new CustomEventInstance(sourceGuid)
                : new Event(eventType, sourceGuid);
        }

        /// <summary>
        /// Delivers the event to the engine's EventReceived subscribers.
        /// </summary>
        public void RaiseEvent(Event raisedEvent)
        {
            if (raisedEvent == null)
                throw new ArgumentNullException(nameof(raisedEvent));

            var args = raisedEvent is CustomEventInstance custom
                ? new CustomEventReceivedEventArgs(custom.SourceGuid, custom.Id.Value, custom.Message)
                : new EventReceivedEventArgs(raisedEvent.EventType, raisedEvent.SourceGuid);
            m_engine.OnEventReceived(args);
        }
    }
}
