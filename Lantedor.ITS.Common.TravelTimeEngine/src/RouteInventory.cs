/*
 * Nested containers for a route inventory: a list of items, each pairing an organization with a
 * list of Route objects.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    
        // GET http://<server-url>/<username>/<password>/RouteInventory
        internal class RouteList
        {
            public List<Route> Route { get; set; }
        }

        internal class RouteInventoryItem 
        {
            public OrganizationInformation OrganizationInformation { get; set; }
            public RouteList RouteList { get; set; }
        }
        internal class RouteInventory
        {
            public List<RouteInventoryItem> RouteInventoryItem { get; set; }
        }
}
