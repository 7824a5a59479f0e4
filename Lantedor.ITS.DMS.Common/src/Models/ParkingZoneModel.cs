using System;
using System.Security.Cryptography;
using Newtonsoft.Json;

namespace Lantedor.ITS.DMS.Common.Models
{
    // NOTE: CANNOT SERIALISE OBJECTS WITHOUT DEFAULT CONSTRUCTOR!
    public class ParkingZoneModel
    {
        /// <summary>
        /// Clamped at zero, so an over-full zone reports 0 rather than a negative value; for
        /// example, capacity 50 with occupancy 53 gives 0.
        /// </summary>
        public int Availability => Math.Max(0, Capacity - VehicleOccupancy);

        public int Capacity => _capacity;
        public Guid Guid => _guid;

        public DateTime LastUpdateTimeUtc => _lastUpdateUtc;

        public string Name => _name;

        public int VehicleOccupancy => _occupancy;

        private readonly Guid _guid = Guid.Empty;

        private DateTime _lastUpdateUtc = DateTime.UtcNow;

        private readonly object _lock = new object();
        private string _name = string.Empty;

        private int _occupancy;

        private int _capacity;

        /// <summary>
        /// Capacity and occupancy are stored as given, without clamping; only Availability hides
        /// occupancy above capacity.
        /// </summary>
        public ParkingZoneModel(Guid guid, string name, int capacity, int occupancy)
        {
            _guid = guid;
            Update(name, capacity, occupancy);
        }

        /// <summary>
        /// Sets the number of allocated spaces and number of spaces used.
        /// We have to do this as the GarageCarDetect plugin resets the values to mimic the garage data after it
        /// receives a webhook for a ParkingLotOccupancyChangedEvent. So our values keep getting reset
        /// </summary>
        public void Update(string name, int capacity, int occupancy)
        {
            // The lock makes the four fields change together for other callers of Update, but the
            // property getters read them without taking the lock.
            lock (_lock)
            {
                _lastUpdateUtc = DateTime.UtcNow;
                _name = name;
                _occupancy = occupancy;
                _capacity = capacity;
            }
        }


    }
}
