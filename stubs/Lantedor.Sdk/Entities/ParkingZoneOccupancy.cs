// Stand-in for the platform SDK (Lantedor.Sdk): one count of a parking zone.
namespace Lantedor.Sdk.Entities
{
    public class ParkingZoneOccupancy
    {
        public ParkingZoneOccupancy(int capacity, int vehicles)
        {
            Capacity = capacity;
            Vehicles = vehicles;
        }

        public int Capacity { get; }

        /// <summary>
        /// The vehicles in the zone.
        /// </summary>
        public int Vehicles { get; }
    }
}
