using System;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.ITS.DMS.Common.Models
{
    /// <summary>
    /// Holds one permit within one lot; its PermitId is derived from both ids, so the same permit
    /// in two lots gets two different ids.
    /// </summary>
    public class ParkingPermitModel
    {
        public int Allocated => _allocated;

        public DateTime LastUpdateUtc => _lastUpdateUtc;
        public Guid PermitId => _derivedGuid;

        public Guid LotId => _lotGuid;

        public Guid FreeFlowPermitId => _permitGuid;

        public string PermitName => _name;

        /// <summary>
        /// Returns the number of cars using permit
        /// </summary>
        public int Usage => _usage;

        /// <summary>
        /// Return the FreeFlow ParkingPermitId
        /// </summary>
        private readonly Guid _permitGuid = Guid.Empty;

        /// <summary>
        /// Returns the FreeFlow ParklingLotId
        /// </summary>
        private readonly Guid _lotGuid = Guid.Empty;

        /// <summary>
        /// We generate a unique guid from the concatenation of LotId and PermitId so we can it as the DMS DataSourceId
        /// </summary>
        private readonly Guid _derivedGuid = Guid.Empty;

        /// <summary>
        /// Return the number of cars allowed for this ParkingPermit
        /// </summary>
        private int _allocated;

        /// <summary>
        /// Return the update time
        /// </summary>
        private DateTime _lastUpdateUtc = DateTime.UtcNow;

        /// <summary>
        /// Return the Permit name
        /// </summary>
        private string _name = string.Empty;

        /// <summary>
        /// Return the number of cars using permit
        /// </summary>
        private int _usage;


        public ParkingPermitModel(Guid permitGuid, Guid lotGuid, string name, int allocated, int usage)
        {
            _permitGuid = permitGuid;
            _lotGuid = lotGuid;
            _derivedGuid = DeriveGuidFromLotAndPermit(lotGuid, permitGuid);
            // Update sets the name, counts and timestamp, so the constructor and later refreshes
            // share the same clamping rule.
            Update(name, allocated, usage);
        }

        /// <summary>
        /// Sets the number of allocated spaces and number of spaces used.
        /// We have to do this as the GarageCarDetect plugin resets the values to mimic the garage data after it
        /// receives a webhook for a ParkingLotOccupancyChangedEvent. So our values keep getting reset
        /// </summary>
        public void Update(string name, int allocated, int usage)
        {
            _name = name;
            _allocated = allocated;

            // Usage is clamped to the allocation, so a permit never reports more cars than it
            // allows; for example, allocated 10 with usage 12 stores 10.
            if (usage <= allocated) _usage = usage;
            else _usage = _allocated;

            _lastUpdateUtc = DateTime.UtcNow;
        }

        /// <summary>
        /// Derives a unique DMS DataSourceId from the lot guid and the permit guid
        /// </summary>
        /// <param name="lotGuid"></param>
        /// <param name="permitGuid"></param>
        private Guid DeriveGuidFromLotAndPermit(Guid lotGuid, Guid permitGuid)
        {
            // The result is deterministic: the same lot and permit pair always yields the same id,
            // so it stays stable across restarts and reloads.
            Guid derivedGuid = Guid.Empty;
            // ASCII: Lot20BCE5C7-CA05-4CF8-B87F-A257136F1E55-Permit3C0BC72B-CADE-4999-AE03-51EF4911BBE2
            var lotPermit = string.Format("Lot{0}-Permit{1}", lotGuid, permitGuid);

            // MD5 produces exactly 16 bytes, which is the length the Guid byte-array constructor
            // requires.
            using (var md5 = MD5.Create())
            {
                {
                    //use md5 to reduce the text to 16 bytes
                    var hash = md5.ComputeHash(Encoding.Default.GetBytes(lotPermit));

                    //derive new Guid
                    derivedGuid = new Guid(hash);
                }
            }

            return derivedGuid;
        }
    }
}
