// Stand-in for the platform SDK (Lantedor.Sdk): a query of a report that a plug-in defines, as the
// platform hands it to the plug-ins that support the report.
using System;
using System.Collections.ObjectModel;

namespace Lantedor.Sdk.Queries
{
    public class CustomQuery : ReportQuery
    {
        public CustomQuery(Guid customReportId)
        {
            CustomReportId = customReportId;
        }

        public Guid CustomReportId { get; }

        /// <summary>
        /// The entities the report is about.
        /// </summary>
        public Collection<Guid> QueryEntities { get; } = new Collection<Guid>();

        public int MaximumResultCount { get; set; } = 500;

        public DateTimeRange TimeRange { get; set; }

        /// <summary>
        /// The report's own filter, as text its plug-in reads.
        /// </summary>
        public string FilterData { get; set; }

        /// <summary>
        /// The platform hands a custom query to the plug-ins that support its report; here the host
        /// does (Plugin.ReceiveQuery), so the query does not run by itself.
        /// </summary>
        protected override QueryCompletedEventArgs Run()
        {
            throw new NotSupportedException("A custom query is answered by the plug-in it is handed to.");
        }
    }

    /// <summary>
    /// From DateTime for TimeSpan.
    /// </summary>
    public class DateTimeRange
    {
        public DateTimeRange(DateTime dateTime, TimeSpan timeSpan)
        {
            DateTime = dateTime;
            TimeSpan = timeSpan;
        }

        public DateTime DateTime { get; }

        public TimeSpan TimeSpan { get; }
    }

    public enum ReportQueryType
    {
        Custom,
        GenericDataReport
    }
}
