/*
 * One paid parking session from the transactions response, filled by JSON deserialization.
 * PlateInfoConverter reads only TransactionID, LicencePlate, StartTime and EndTime; Date and
 * TransactionDateTime play no part in the plate times.
 */
using System;

namespace Lantedor.Plugins.Pbp.NorreLin.Entities
{
    public class ParkingTransaction
    {
        public string Amount { get; set; }
        public DateTime Date { get; set; }
        public DateTime EndTime { get; set; }
        public string LicencePlate { get; set; }
        public string MethodOfCapture { get; set; }
        public int ParkingDuration { get; set; }
        public DateTime StartTime { get; set; }
        public string StateOfRegistration { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public string TransactionID { get; set; }
        public string ZoneName { get; set; }
    }
}
