/*
 * Data shapes for a list of link status entries, each with a link id, two travel time states, a
 * travel time in seconds and a status time.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class ExtLinkStatusList
    {
        public List<ExtLinkStatus> ExtLinkStatus { get; set; }
    }

    public class ExtLinkStatus 
    {
        public string LinkId { get; set; }
        public TravelTimeState RelativeState { get; set; }   // has extension points
        public TravelTimeState TravelTimeState { get; set; } //has extension
        public int TravelTimeSeconds { get; set; }
        public long StatusTime { get; set; }
    }
}
