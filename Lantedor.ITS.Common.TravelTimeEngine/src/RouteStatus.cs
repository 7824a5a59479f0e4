/*
 * Status of one route; Route shows TravelTime as minutes and SpeedAverage in km/h and mph, and
 * reads its state from Any.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class RouteStatus
    {
        public string RouteId { get; set; }
        public string routeStatus { get; set; }
        public int Delay { get; set; }
        public int TravelTime { get; set; }
        public int SpeedAverage { get; set; }
        public RouteStatusExt Any { get; set; }
        public TmddTime LastUpdateTime { get; set; }
    }
   
}
