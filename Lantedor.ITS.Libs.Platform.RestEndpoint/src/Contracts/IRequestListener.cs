/*
 * Listener contract reporting received request contexts and errors through events, controlled by
 * Start and Stop.
 */
using System;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts
{
    public interface IRequestListener
    {
        event EventHandler<RequestEventArgs> RequestReceived;
        event EventHandler<ErrorEventArgs> Error;
        void Start();
        void Stop();
    }
}
