// Stand-in for the platform SDK (Lantedor.Sdk): the kinds of event the suite raises or handles.
namespace Lantedor.Sdk
{
    public enum EventType
    {
        None,
        CustomEvent,
        AlarmTriggered,
        AlarmAcknowledged,
        AlarmResetStateEvent
    }
}
