// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
using System;

namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data
{
    /// <summary>
    /// A plate paid for in a zone, valid from EffectiveDate to ExpiryDate (UTC).
    /// </summary>
    public class PlateInfo
    {
        public string PermitId { get; set; }

        public string PlateNumber { get; set; }

        public DateTime EffectiveDate { get; set; }

        public DateTime ExpiryDate { get; set; }
    }
}
