/*
 * One meter entry of the transactions response, filled by JSON deserialization; PlateInfoConverter
 * uses TransactionID, LicencePlate, TransactionDateTime and TransactionExpiryDateTime.
 */
using System;

namespace Lantedor.Plugins.Pbp.NorreLin.Entities
{
    public class ParkingMeterTransaction
    {
        public string Amount { get; set; }
        public string LicencePlate { get; set; }
        public string MachineID { get; set; }
        public string MethodOfCapture { get; set; }
        public DateTime TransactionDateTime { get; set; }
        public DateTime TransactionExpiryDateTime { get; set; }
        public string TransactionID { get; set; }
        public string Zone { get; set; }
    }
}
