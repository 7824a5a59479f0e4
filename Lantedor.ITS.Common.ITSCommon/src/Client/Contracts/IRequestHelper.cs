using System;
using ITSCommon.Communication.Base;

namespace ITSCommon.Client.Contracts
{
    /// <summary>
    /// Sends a request to a server plug-in through the platform and waits for its response. A
    /// failure or timeout comes back as a failed response, not as an exception.
    /// </summary>
    public interface IRequestHelper
    {
        TResponse SendRequestSync<TRequest, TResponse>(Guid pluginGuid, TRequest request, int timeout)
            where TResponse : ResponseBase<TResponse>, new();

        /// <summary>
        /// Sends to the plug-in given to SetPluginGuid.
        /// </summary>
        TResponse SendRequestSync<TRequest, TResponse>(TRequest request, int timeout)
            where TResponse : ResponseBase<TResponse>, new();

        void SetPluginGuid(Guid pluginGuid);
    }
}
