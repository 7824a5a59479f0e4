using System;

namespace DMSComms
{
    /// <summary>
    /// A sign operation or a message rendering failed; RootCause keeps the error behind it, if any.
    /// </summary>
    public class DMSCommsException : Exception
    {
        public DMSCommsException(string message) : base(message)
        {
        }

        public Exception RootCause { get; set; }
    }
}
