namespace Lantedor.ITS.DMS.Common.Contracts
{
    using Lantedor.ITS.DMS.Common.Models;
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Combines one fetch step for parking zones and permits with Guid lookups and full
    /// enumerations of each. It also takes a PluginConfiguration to update free-flow parking.
    /// </summary>
    public interface IParkingZoneManager
    {
        void FetchParkingZonesAndPermits();

        ParkingZoneModel GetParkingZone(Guid parkingZone);

        IEnumerable<ParkingZoneModel> GetParkingZones();

        ParkingPermitModel GetParkingPermit(Guid parkingPermit);

        IEnumerable<ParkingPermitModel> GetParkingPermits();

        void UpdateFreeFlowParking(PluginConfiguration pluginConfiguration);
    }
}
