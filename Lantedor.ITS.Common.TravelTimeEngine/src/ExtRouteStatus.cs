/*
 * Route version of the ExtLinkStatus entry: a route id, two states, a travel time in seconds and a
 * status time.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    // GET http://<server-url>/<username>/<password>/RouteStatusList
    public class ExtRouteStatus
    {
        public string RouteId { get; set; }
        public TravelTimeState RelativeState { get; set; }   // has extension points
        public TravelTimeState TravelTimeState { get; set; } //has extension
        public int TravelTimeSeconds { get; set; }
        public long StatusTime { get; set; }
    }
}
