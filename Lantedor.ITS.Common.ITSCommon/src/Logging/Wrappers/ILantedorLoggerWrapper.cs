using System;

namespace Lantedor.ITS.Common.ITSCommon.Logging.Wrappers
{
    /// <summary>
    /// The platform logger as LantedorLogger uses it: a switch and two writes for each level.
    /// </summary>
    public interface ILantedorLoggerWrapper
    {
        bool IsDebugEnabled { get; }
        bool IsErrorEnabled { get; }
        bool IsFatalEnabled { get; }
        bool IsInformationEnabled { get; }
        bool IsWarningEnabled { get; }

        void TraceDebug(Exception exception, string message);
        void TraceDebug(string message);
        void TraceError(Exception exception, string message);
        void TraceError(string message);
        void TraceFatal(Exception exception, string message);
        void TraceFatal(string message);
        void TraceInformation(Exception exception, string message);
        void TraceInformation(string message);
        void TraceWarning(Exception exception, string message);
        void TraceWarning(string message);
    }
}
