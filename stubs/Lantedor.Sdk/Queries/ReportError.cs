// Stand-in for the platform SDK (Lantedor.Sdk): why a report query gave no full result.
namespace Lantedor.Sdk.Queries
{
    public enum ReportError
    {
        NoError,
        Failure,
        NoData,
        LimitedData,
        Truncated,
        NoRecordIn2WayComm
    }
}
