/*
 * Holds the search text and paging state for fetching message history in pages. The constructor
 * reads an optional search string from serialized filter data, and Update records each fetched
 * page so Continue can tell the caller when to stop.
 */
using System;
using System.Collections.ObjectModel;
using ITSCommon.Serialization;
using Lantedor.ITS.Common.ITSCommon.Util;

namespace Lantedor.ITS.DMS.Common.Reports
{
    public class MsgHistReportFilter
    {
        /// <summary>
        /// Empty input, or data whose Search is null or empty, leaves UseMsgSearch false and
        /// MsgSearch null.
        /// </summary>
        public MsgHistReportFilter(string filterData)
        {
            if (string.IsNullOrEmpty(filterData))
                return;

            var msgFilter = SerializationHelper.Deserialize<DmsMessageHistoryFilterData>(filterData);

            if (string.IsNullOrEmpty(msgFilter?.Search))
                return;

            UseMsgSearch = true;
            MsgSearch = msgFilter.Search;
        }

        public string MsgSearch { get; private set; }

        public bool UseMsgSearch { get; private set; }

        public int Page { get; set; } = 0;

        public int TotalCount { get; set; } = 0;

        public int PageSize { get; set; } = 500;

        public int LastPageSize { get; set; } = 500;

        public int MaxResultCount { get; set; } = 500;

        /// <summary>
        /// With defaults, Update(500) gives TotalCount 500 and Continue stays true; a second
        /// Update(500) brings 1000, above 500, so it turns false. Update(120) would instead stop it
        /// at once, since 120 differs from PageSize.
        /// </summary>
        public bool Continue => LastPageSize == PageSize && TotalCount <= MaxResultCount;

        public Collection<Guid> EntityGuids { get; set; }

        public TimeRange TimeRange { get; set; }

        /// <summary>
        /// Call once for each fetched page with its row count.
        /// </summary>
        public void Update(int resultsCount)
        {
            Page++;
            LastPageSize = resultsCount;
            TotalCount += resultsCount;
        }

        /// <summary>
        /// These read TimeRange, which must be set first; the end is the start plus the span.
        /// </summary>
        public DateTime StartDateTime() => TimeRange.DateTime;

        public DateTime EndDateTime() => StartDateTime() + TimeSpan();

        public TimeSpan TimeSpan() => TimeRange.TimeSpan;
    }
}
