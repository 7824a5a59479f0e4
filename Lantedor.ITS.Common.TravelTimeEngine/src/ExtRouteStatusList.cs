/*
 * Wraps a list of ExtRouteStatus entries.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class ExtRouteStatusList
    {
        public List<ExtRouteStatus> ExtRouteStatus { get; set; }
    }
}
