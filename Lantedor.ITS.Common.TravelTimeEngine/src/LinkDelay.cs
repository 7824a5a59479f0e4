/*
 * Holder for a Current and a Predeicted delay, both integers.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class LinkDelay
    {
        public int Current { get; set; }
        public int Predeicted { get; set; }
    }
}
