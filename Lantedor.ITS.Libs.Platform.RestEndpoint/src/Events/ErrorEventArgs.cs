/*
 * Error event data: a message plus an exception that stays null unless the caller supplies one.
 */
using System;

namespace Lantedor.ITS.Libs.Platform.RestEndpoint.Events
{
    public class ErrorEventArgs : EventArgs
    {
        public string Error { get; }

        public Exception OptionalException { get; }

        public ErrorEventArgs(string error, Exception optionalException = null)
        {
            Error = error;
            OptionalException = optionalException;
        }
    }
}
