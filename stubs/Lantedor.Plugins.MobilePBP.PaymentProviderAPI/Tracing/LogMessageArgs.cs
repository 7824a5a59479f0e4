// Stands in for the host platform's pay-by-plate API: only the members the NorreLin plug-in uses.
using System;

namespace Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing
{
    public enum TraceSeverity
    {
        Trace,
        Information,
        Warning,
        Error
    }

    /// <summary>
    /// A log message from an engine; the engine stamps its instance identity on it.
    /// </summary>
    public class LogMessageArgs : EventArgs
    {
        public LogMessageArgs(string message, TraceSeverity severity, Exception exception = null)
        {
            Message = message;
            Severity = severity;
            Exception = exception;
        }

        public string Message { get; }

        public TraceSeverity Severity { get; }

        public Exception Exception { get; }

        public Guid ServiceGuid { get; set; }

        public string ServiceName { get; set; }
    }
}
