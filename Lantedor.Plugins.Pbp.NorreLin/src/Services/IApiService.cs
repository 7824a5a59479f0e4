/*
 * Server calls the provider relies on: fetch a zone's transactions, check one plate in a zone, and
 * raise log messages the provider forwards.
 */
using System;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;
using Lantedor.Plugins.Pbp.NorreLin.Entities;

namespace Lantedor.Plugins.Pbp.NorreLin.Services
{
    public interface IApiService
    {
        event EventHandler<LogMessageArgs> LogMessageAdded;
        TransactionsResponse GetParkingTransactions(PayServiceZone zone);
        bool IsPlateValid(PayServiceZone zone, string plate);
    }
}
