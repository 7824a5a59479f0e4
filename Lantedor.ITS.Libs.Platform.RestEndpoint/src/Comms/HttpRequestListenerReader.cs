/*
 * Wraps an HttpListener in an accept loop. Start begins one asynchronous wait, and each completed
 * wait starts the next one before raising RequestReceived, so requests keep being accepted while a
 * handler runs.
 */
using System;
using System.Net;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Events;
using ErrorEventArgs = Lantedor.ITS.Libs.Platform.RestEndpoint.Events.ErrorEventArgs;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Comms
{
    /// <summary>
    /// Reads the contexts of an <see cref="HttpListener"/> and raises one event per request.
    /// </summary>
    public class HttpRequestListenerReader : IRequestListener, IDisposable
    {
        private readonly HttpListener _listener;

        public event EventHandler<RequestEventArgs> RequestReceived;
        public event EventHandler<ErrorEventArgs> Error;

        public HttpRequestListenerReader(HttpListener listener)
        {
            _listener = listener;
        }

        public void Start()
        {
            _listener.Start();
            // Only one wait is pending at a time; OnContextReceived starts the next one.
            _listener.BeginGetContext(OnContextReceived, null);
        }

        public void Stop()
        {
            // This check makes Stop harmless on a listener that is no longer listening, so Dispose
            // can call it after an explicit Stop.
            if (_listener.IsListening)
            {
                _listener.Stop();
            }
        }

        public void Dispose()
        {
            Stop();
            _listener.Close();
        }

        private void OnContextReceived(IAsyncResult result)
        {
            HttpListenerContext context;

            try
            {
                context = _listener.EndGetContext(result);
            }
            catch (Exception ex)
            {
                // Stopping the listener ends the pending read; that is not a fault.
                if (_listener.IsListening)
                {
                    Error?.Invoke(this, new ErrorEventArgs("Listener failed to receive a request.", ex));
                }
                return;
            }

            // The next wait starts before the event is raised, so a slow handler does not hold up
            // the next request. After Stop, no new wait starts and the loop ends.
            if (_listener.IsListening)
            {
                _listener.BeginGetContext(OnContextReceived, null);
            }

            RequestReceived?.Invoke(this, new RequestEventArgs(context));
        }
    }
}
