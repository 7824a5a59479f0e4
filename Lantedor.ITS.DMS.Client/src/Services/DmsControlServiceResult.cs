/*
 * Carries the outcome of a DMS control operation, which defaults to success with an empty error
 * message.
 */
using Lantedor.ITS.DMS.Client.Contracts;

namespace Lantedor.ITS.DMS.Client.Services
{
    #region DMS Control

    public class DmsControlServiceResult : IDmsControlServiceResult
    {
        public string ErrorMessage { get; } = string.Empty;

        public bool Success { get; } = true;

        public DmsControlServiceResult()
        {

        }

        /// <summary>
        /// Any message passed here, even an empty one or null, marks the result as failed.
        /// </summary>
        public DmsControlServiceResult(string errorMessage)
        {
            Success = false;
            ErrorMessage = errorMessage;
        }
    }

    #endregion
}
