/*
 * Outcome of a service call: a success flag and error text.
 */
namespace Lantedor.ITS.DMS.Client.Contracts
{
    public interface IDmsControlServiceResult
    {
        bool Success { get; }
        string ErrorMessage { get; }
    }
}
