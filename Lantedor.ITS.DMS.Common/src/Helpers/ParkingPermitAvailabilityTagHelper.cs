/*
 * Looks up a parking permit by Guid and reports its free or allocated spaces. An unknown permit
 * returns false with -1 as the output.
 */
using System;
using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Models;

namespace Lantedor.ITS.DMS.Common.Helpers
{
    public static class ParkingPermitAvailabilityTagHelper
    {
        /// <summary>
        /// Free spaces are Allocated minus Usage, floored at 0: 50 allocated with 20 used gives 30,
        /// and with 53 used gives 0.
        /// </summary>
        public static bool GetAvailability(IParkingZoneManager parkingZoneManager, Guid permitGuid, out int availability)
        {
            ParkingPermitModel model = parkingZoneManager.GetParkingPermit(permitGuid);
            if (model == null)
            {
                availability = -1;
                return false;
            }

            availability = Math.Max(0, model.Allocated - model.Usage);
            return true;
        }

        /// <summary>
        /// Capacity is the permit's Allocated count as stored.
        /// </summary>
        public static bool GetCapacity(IParkingZoneManager parkingZoneManager, Guid permitGuid, out int capacity)
        {
            ParkingPermitModel model = parkingZoneManager.GetParkingPermit(permitGuid);
            if (model == null)
            {
                capacity = -1;
                return false;
            }

            capacity = model.Allocated;
            return true;
        }
    }
}
