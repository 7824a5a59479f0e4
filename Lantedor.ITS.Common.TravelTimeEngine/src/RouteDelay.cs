/*
 * Holder for a Current and a Predeicted route delay, both integers.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class RouteDelay
    {
        public int Current { get; set; }
        public int Predeicted { get; set; }

    }
}
