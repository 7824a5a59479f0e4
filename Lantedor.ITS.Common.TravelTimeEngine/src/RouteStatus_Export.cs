/*
 * Internal wrappers for route status data: a response holds items, each pairing an organization
 * with a list of RouteStatus objects.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    // GET http://<server-url>/<username>/<password>/RouteStatus
    internal class RouteStatusItem
    {
        public OrganizationInformation OrganizationInormation { get; set; }
        public RouteStatusList RouteList { get; set; }
    }

    internal class RouteStatusList
    {
        public List<RouteStatus> Route { get; set; }
    }

    internal class RouteStatusResponse
    {
        public List<RouteStatusItem> RouteStatusItem { get; set; }
    }

}
