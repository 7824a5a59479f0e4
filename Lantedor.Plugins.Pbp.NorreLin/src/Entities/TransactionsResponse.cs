/*
 * Top-level JSON body of GetParkingTransactions. PlateInfoConverter reads only its two transaction
 * arrays, and either stays null when the JSON omits it.
 */
namespace Lantedor.Plugins.Pbp.NorreLin.Entities
{
    public sealed class TransactionsResponse
    {
        public string GeneratedIn { get; set; }
        public string Message { get; set; }
        public object MoreInfo { get; set; }
        public ParkingMeterTransaction[] ParkingMeterTransactionList { get; set; }
        public ParkingTransaction[] ParkingTransactionList { get; set; }
        public string ScreenMessage { get; set; }
        public int ServiceCode { get; set; }
        public object ServiceResponseAction { get; set; }
        public int StatusCode { get; set; }
    }
}
