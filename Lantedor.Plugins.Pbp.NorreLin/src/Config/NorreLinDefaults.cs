/*
 * Query keys, formats and paths that ApiService uses to build its two GET requests; each key is
 * sent in the query string exactly as written, casing included.
 */
namespace Lantedor.Plugins.Pbp.NorreLin.Config
{
    public static class NorreLinDefaults
    {
        /// <summary>
        /// Scheme name placed in the Authorization header ahead of the Base64 credentials from
        /// TokenAuthorizationBuilder.
        /// </summary>
        public const string ApiTokenHeader = "Basic";
        public const string ApiGetParkingTransactionsAction = "externalservices/Reports/GetParkingTransactions";
        public const string ApiTransactionStartDateKey = "startDateTime";
        public const string ApiTransactionEndDateKey = "EndDateTime";
        public const string ApiTransactionAreaIdKey = "ZoneName";
        public const string ApiTransactionSurchageKey = "ShowSurchargeOnly";
        public const string ApiTransactionSurchageValue = "false";
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public const string ApiLastChanceLookupAction = "v2/ParkingTag/EnforcerQuery/ValidateParking";
        public const string ApiLastChanceLookupAreaIdKey = "ZoneName";
        public const string ApiLastChanceLookupLicensePlateKey = "vehicleRego";
        public const int ApiLastChanceLookupSuccessCode = 200;
    }
}
