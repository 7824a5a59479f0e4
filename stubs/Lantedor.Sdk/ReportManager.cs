// Stand-in for the platform SDK (Lantedor.Sdk): makes the report queries a plug-in runs.
using System;
using Lantedor.Sdk.Queries;

namespace Lantedor.Sdk
{
    public class ReportManager
    {
        private readonly Engine m_engine;

        internal ReportManager(Engine engine)
        {
            m_engine = engine;
        }

        /// <summary>
        /// The entity configuration report is answered from the engine's own entities.
        /// </summary>
        public ReportQuery CreateReportQuery(ReportType reportType)
        {
            return reportType == ReportType.EntityConfiguration ? new EntityConfigurationQuery(m_engine) : null;
        }

        /// <summary>
        /// Raised with each batch of results a plug-in sends for the query of messageId.
        /// </summary>
        public event Action<int, ReportQueryResults> QueryResultSent;

        /// <summary>
        /// Raised when a plug-in is done with the query of messageId: whether it succeeded, the
        /// error and its details.
        /// </summary>
        public event Action<int, bool, ReportError, string> QueryCompleted;

        public void SendQueryResult(int messageId, ReportQueryResults results)
        {
            QueryResultSent?.Invoke(messageId, results);
        }

        public void SendQueryCompleted(int messageId, Guid querySource, Guid resultSource, bool success, ReportError error, string errorDetails)
        {
            QueryCompleted?.Invoke(messageId, success, error, errorDetails);
        }
    }
}
