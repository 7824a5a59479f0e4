// Stand-in for the platform SDK (Lantedor.Sdk): the kinds of report query.
namespace Lantedor.Sdk.Queries
{
    public enum ReportType
    {
        /// <summary>
        /// The entities of the kinds a query's filter names.
        /// </summary>
        EntityConfiguration
    }
}
