using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    /// <summary>
    /// Should contain information about the response to the request.
    /// </summary>
    internal class ResponseStatus
    {
        /// <summary>
        /// Error messages returned with the response, alongside its success flag.
        /// </summary>
        public List<string> ErrorInfo { get; set; }
        public bool Success { get; set; }
    }
}
