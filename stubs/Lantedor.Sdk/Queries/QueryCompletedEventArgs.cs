// Stand-in for the platform SDK (Lantedor.Sdk): the result of a report query.
using System;
using System.Data;

namespace Lantedor.Sdk.Queries
{
    public class QueryCompletedEventArgs : EventArgs
    {
        internal QueryCompletedEventArgs(DataTable data, ReportError error)
        {
            Data = data;
            Error = error;
        }

        public bool Success => Error == ReportError.NoError;

        public ReportError Error { get; }

        public DataTable Data { get; }
    }
}
