using System;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;
using ErrorEventArgs = Lantedor.ITS.Libs.Platform.RestEndpoint.Events.ErrorEventArgs;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts
{
    /// <summary>
    /// Disposing the endpoint should release the underlying listener as well.
    /// </summary>
    public interface IEndpoint : IDisposable
    {
        /// <summary>
        ///     POST request event
        /// </summary>
        event EventHandler<PostEventArgs> Post;

        /// <summary>
        ///     Error event
        /// </summary>
        event EventHandler<ErrorEventArgs> Error;

        /// <summary>
        ///     Not Authorized event
        /// </summary>
        event EventHandler<NotAuthorizedEventArgs> AuthFailure;

        /// <summary>
        /// Get event
        /// </summary>
        event EventHandler<GetEventArgs> Get;

        /// <summary>
        ///     Begins listening to requests
        /// </summary>
        void Start();

        /// <summary>
        ///     Stops listening to requests
        /// </summary>
        void Stop();
    }
}
