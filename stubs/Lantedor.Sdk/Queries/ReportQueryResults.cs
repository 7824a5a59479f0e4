// Stand-in for the platform SDK (Lantedor.Sdk): one batch of results a plug-in sends for a query.
using System;
using System.Data;

namespace Lantedor.Sdk.Queries
{
    public class ReportQueryResults
    {
        /// <summary>
        /// The plug-in that answers.
        /// </summary>
        public Guid ResultSource { get; set; }

        /// <summary>
        /// Who asked.
        /// </summary>
        public Guid QuerySource { get; set; }

        public ReportQueryType ReportQueryType { get; set; }

        public DataSet Results { get; set; }

        public QueryResultError Error { get; set; }

        public bool Succeeded { get; set; }
    }

    public class QueryResultError
    {
        public ErrorType ErrorType { get; set; }
    }

    public enum ErrorType
    {
        NoError,
        Success,
        Failure
    }
}
