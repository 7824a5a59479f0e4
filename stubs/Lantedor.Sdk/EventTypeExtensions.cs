// Stand-in for the platform SDK (Lantedor.Sdk): the name of an event type, for logs.
namespace Lantedor.Sdk
{
    public static class EventTypeExtensions
    {
        public static string GetName(this EventType eventType)
        {
            return eventType.ToString();
        }
    }
}
