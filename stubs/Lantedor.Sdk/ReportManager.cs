// Stand-in for the platform SDK (Lantedor.Sdk): makes the report queries a plug-in runs.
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
    }
}
