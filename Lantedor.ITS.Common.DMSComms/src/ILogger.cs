using System;

namespace DMSComms
{
    /// <summary>
    /// Where the sign drivers write their trace.
    /// </summary>
    public interface ILogger
    {
        void TraceDebug(string message);
        void TraceError(string message);
        void TraceError(Exception exception, string message);
    }
}
