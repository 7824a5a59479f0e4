/*
 * Contract for turning a deserialized transactions response into the host's PlateInfo records.
 */
using System.Collections.Generic;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.Pbp.NorreLin.Entities;

namespace Lantedor.Plugins.Pbp.NorreLin.Converters
{
    public interface IPlateInfoConverter
    {
        IList<PlateInfo> ConvertToPlateInfo(TransactionsResponse transactionsResponse);
    }
}
