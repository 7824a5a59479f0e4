using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract
{
    /// <summary>
    /// Data contract carrying one parking lot's capacity, total occupancy and per-permit usage, as
    /// exchanged with the parking service; members are serialized by name, so renaming a property
    /// changes the wire format.
    /// </summary>
    [DataContract]
    public class ParkingLotOccupancy
    {
        /// <summary>
        ///     Capacity of parking lot
        /// </summary>
        [DataMember]
        public long Capacity { get; set; }

        /// <summary>
        ///     Total occupancy of parking lot
        /// </summary>
        [DataMember]
        public long Occupancy { get; set; }

        /// <summary>
        ///     Parking lot system id
        /// </summary>
        [DataMember]
        public System.Guid ParkingLotId { get; set; }

        /// <summary>
        ///     Parking lot name
        /// </summary>
        [DataMember]
        public string ParkingLotName { get; set; }

        /// <summary>
        ///     Information regarding each permit usage in  the parking lot
        /// </summary>
        [DataMember]
        public IList<PermitUsage> PermitUsages { get; set; }
    }
}
