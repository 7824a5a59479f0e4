/*
 * Deserialized by MsgHistReportFilter; an empty Search leaves searching off.
 */
namespace Lantedor.ITS.DMS.Common.Reports
{
    public class DmsMessageHistoryFilterData
    {
        public string Search { get; set; } = string.Empty;
    }
}
