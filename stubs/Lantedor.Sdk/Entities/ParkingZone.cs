// Stand-in for the platform SDK (Lantedor.Sdk): a parking zone and its occupancy.
using System;

namespace Lantedor.Sdk.Entities
{
    public class ParkingZone : Entity
    {
        public ParkingZone(string name) : base(Guid.NewGuid(), EntityType.ParkingZone)
        {
            Name = name;
        }

        /// <summary>
        /// The configured number of places.
        /// </summary>
        public int Capacity
        {
            get => GetValue<int>(nameof(Capacity));
            set => SetValue(nameof(Capacity), value);
        }

        /// <summary>
        /// The last count reported; none yet reads as an empty zone of no capacity.
        /// </summary>
        public ParkingZoneOccupancy Occupancy
        {
            get => GetValue<ParkingZoneOccupancy>(nameof(Occupancy)) ?? new ParkingZoneOccupancy(0, 0);
            set => SetValue(nameof(Occupancy), value);
        }
    }
}
