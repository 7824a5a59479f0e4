/*
 * Turns the routes, parking zones, parking permits and instrumented areas that the managers
 * resolved through IoC know into name and Guid items for the configurators' entity choices. Each
 * call asks the manager again and returns a finished list.
 */
using System.Collections.Generic;
using System.Linq;
using Lantedor.ITS.DMS.Client.Composition;
using Lantedor.ITS.DMS.Common.Contracts;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// Lists the entities a tag can name, as the managers currently know them.
    /// </summary>
    public static class EntityItemHelper
    {
        public static IEnumerable<EntityItem> GetRoutes()
        {
            // ToList runs the projection at once, so enumerating the items later does not query
            // the manager again.
            return IoC.GetInstance<ITravelTimesManager>().GetRoutes()
                .Select(route => new EntityItem { Name = route.RouteName, Guid = route.GetId() }).ToList();
        }

        public static IEnumerable<EntityItem> GetParkingZones()
        {
            return IoC.GetInstance<IParkingZoneManager>().GetParkingZones()
                .Select(zone => new EntityItem { Name = zone.Name, Guid = zone.Guid }).ToList();
        }

        public static IEnumerable<EntityItem> GetParkingPermits()
        {
            return IoC.GetInstance<IParkingZoneManager>().GetParkingPermits()
                .Select(permit => new EntityItem { Name = permit.PermitName, Guid = permit.PermitId }).ToList();
        }

        public static IEnumerable<EntityItem> GetInstrumentedAreas()
        {
            // Only instrumented areas are sorted by name; the other lists keep the order the
            // manager gives.
            return IoC.GetInstance<IInstrumentedAreaManager>().GetInstrumentedAreas()
                .Select(area => new EntityItem { Name = area.Name, Guid = area.Guid }).OrderBy(item => item.Name).ToList();
        }
    }
}
