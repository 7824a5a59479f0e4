using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract
{
    /// <summary>
    /// The KnownType entries let the serializer accept these exception types in the Exception
    /// member; an exception of any other derived type fails to serialize.
    /// </summary>
    [DataContract]
    [KnownType(typeof(AggregateException))]
    [KnownType(typeof(SerializationException))]
    public class TenantOccupancyResponse
    {
        /// <summary>
        ///     Occurred exception or exceptions
        /// </summary>
        [DataMember]
        public Exception Exception { get; set; }

        /// <summary>
        ///     The list of occupancy information for all parking lots
        /// </summary>
        [DataMember]
        public IList<ParkingLotOccupancy> ParkingLotOccupancies { get; set; }

        /// <summary>
        ///     The occupancy information was successfully collected
        /// </summary>
        [DataMember]
        public bool Successful { get; set; }
    }
}
