/*
 * Flattens both transaction lists of a TransactionsResponse into one PlateInfo list for the
 * provider's zone fetch. Parking transactions are added first, then parking meter transactions,
 * and in both the start and end times are converted to UTC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.Pbp.NorreLin.Entities;

namespace Lantedor.Plugins.Pbp.NorreLin.Converters
{
    public sealed class PlateInfoConverter : IPlateInfoConverter
    {
        /// <inheritdoc />
        public IList<PlateInfo> ConvertToPlateInfo(TransactionsResponse transactionsResponse)
        {
            // A null response is rejected, while a response whose lists are null or empty gives an
            // empty list rather than null.
            if (transactionsResponse == null)
            {
                throw new ArgumentNullException();
            }

            var plates = new List<PlateInfo>();

            var parkingTransactions = transactionsResponse.ParkingTransactionList;
            if (parkingTransactions != null && parkingTransactions.Any())
            {
                // AddRange enumerates the lazy iterator at once, so each record is converted here,
                // not when the caller reads the list.
                plates.AddRange(ConvertParkingTransactions(parkingTransactions));
            }

            var parkingMeterTransactions = transactionsResponse.ParkingMeterTransactionList;
            if (parkingMeterTransactions != null && parkingMeterTransactions.Any())
            {
                plates.AddRange(ConvertParkingMeterTransactions(parkingMeterTransactions));
            }

            return plates;
        }

        private IEnumerable<PlateInfo> ConvertParkingMeterTransactions(ParkingMeterTransaction[] parkingMeterTransactions)
        {
            foreach (var parkingMeterTransaction in parkingMeterTransactions)
            {
                // Meter records use the transaction time as the start of validity and the expiry
                // time as its end.
                yield return new PlateInfo
                {
                    PermitId = parkingMeterTransaction.TransactionID,
                    PlateNumber = parkingMeterTransaction.LicencePlate,
                    EffectiveDate = parkingMeterTransaction.TransactionDateTime.ToUniversalTime(),
                    ExpiryDate = parkingMeterTransaction.TransactionExpiryDateTime.ToUniversalTime()
                };
            }
        }

        private IEnumerable<PlateInfo> ConvertParkingTransactions(ParkingTransaction[] parkingTransactions)
        {
            foreach (var parkingTransaction in parkingTransactions)
            {
                yield return new PlateInfo
                {
                    PermitId = parkingTransaction.TransactionID,
                    PlateNumber = parkingTransaction.LicencePlate,
                    EffectiveDate = parkingTransaction.StartTime.ToUniversalTime(),
                    ExpiryDate = parkingTransaction.EndTime.ToUniversalTime()
                };
            }
        }
    }
}
