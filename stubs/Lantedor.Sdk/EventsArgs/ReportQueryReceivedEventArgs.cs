// Stand-in for the platform SDK (Lantedor.Sdk): a report query the platform hands a plug-in, and its
// cancellation.
using System;
using Lantedor.Sdk.Queries;

namespace Lantedor.Sdk.EventsArgs
{
    public class ReportQueryReceivedEventArgs : EventArgs
    {
        /// <summary>
        /// messageId ties the results and the completion to the query; querySource is who asked.
        /// </summary>
        public ReportQueryReceivedEventArgs(int messageId, Guid querySource, ReportQuery query)
        {
            MessageId = messageId;
            QuerySource = querySource;
            Query = query;
        }

        public int MessageId { get; }

        public Guid QuerySource { get; }

        public ReportQuery Query { get; }
    }

    public class ReportQueryCancelledEventArgs : EventArgs
    {
        public ReportQueryCancelledEventArgs(int messageId, Guid queryId)
        {
            MessageId = messageId;
            QueryId = queryId;
        }

        public int MessageId { get; }

        public Guid QueryId { get; }
    }
}
