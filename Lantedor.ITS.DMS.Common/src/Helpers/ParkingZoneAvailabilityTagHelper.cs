/*
 * Looks up a parking zone by Guid and reports its availability or capacity. An unknown zone logs
 * an error naming the Guid, sets the output to -1 and returns false.
 */
using System;
using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Models;

namespace Lantedor.ITS.DMS.Common.Helpers
{
    public static class ParkingZoneAvailabilityTagHelper
    {
        /// <summary>
        /// Availability is taken as the zone model reports it, with no floor at 0. The logger is
        /// used only when the zone is not found.
        /// </summary>
        public static bool GetAvailability(IParkingZoneManager parkingZoneManager, ILog logger, Guid entityGuid, out int availability)
        {
            ParkingZoneModel model = parkingZoneManager.GetParkingZone(entityGuid);
            if (model == null)
            {
                logger.Error(string.Format("Could not obtain parking zone for guid: {0}", entityGuid));
                availability = -1;
                return false;
            }
            
            availability = model.Availability;
            return true;
        }

        /// <summary>
        /// Capacity comes straight from the zone model once the lookup succeeds.
        /// </summary>
        public static bool GetCapacity(IParkingZoneManager parkingZoneManager, ILog logger, Guid entityGuid, out int capacity)
        {
            ParkingZoneModel model = parkingZoneManager.GetParkingZone(entityGuid);
            if (model == null)
            {
                logger.Error(string.Format("Could not obtain parking zone for guid: {0}", entityGuid));
                capacity = -1;
                return false;
            }

            capacity = model.Capacity;
            return true;
        }
    }
}
