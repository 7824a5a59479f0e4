/*
 * Event data wrapping one HttpListenerContext, giving handlers both the request and its response.
 */
using System;
using System.Net;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Events
{
    public class RequestEventArgs : EventArgs
    {
        public HttpListenerContext Context { get; }

        public RequestEventArgs(HttpListenerContext context)
        {
            Context = context;
        }

    }
}
