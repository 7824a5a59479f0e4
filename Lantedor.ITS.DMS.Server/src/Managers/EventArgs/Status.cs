/*
 * Stages of an operation: started, in progress, then ended in success or failure.
 */
namespace Lantedor.ITS.DMS.Server.Managers.EventArgs
{
    public enum Status
    {
        Started,

        InProgress,

        EndedSuccess,

        EndedFail
    }
}
