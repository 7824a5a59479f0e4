// Stand-in for the platform SDK's logger (Lantedor.Sdk): writes every entry to the console.
using System;

namespace Lantedor.Sdk.Diagnostics.Logging.Core
{
    /// <summary>
    /// A logger named after its class. Every level is enabled. Entries go to standard error, so a
    /// program's own output on standard output stays apart.
    /// </summary>
    public class Logger
    {
        private static readonly object s_lock = new object();
        private readonly string m_name;

        private Logger(string name)
        {
            m_name = name;
        }

        public static Logger CreateClassLogger(Type type)
        {
            return new Logger(type.FullName);
        }

        public static Logger CreateInstanceLogger(object instance)
        {
            return CreateClassLogger(instance.GetType());
        }

        public bool IsDebugEnabled => true;
        public bool IsErrorEnabled => true;
        public bool IsFatalEnabled => true;
        public bool IsInformationEnabled => true;
        public bool IsWarningEnabled => true;

        public void TraceDebug(string message) => Write("Debug", message, null);
        public void TraceDebug(Exception exception, string message) => Write("Debug", message, exception);
        public void TraceInformation(string message) => Write("Information", message, null);
        public void TraceInformation(string format, params object[] args) => Write("Information", string.Format(format, args), null);
        public void TraceInformation(Exception exception, string message) => Write("Information", message, exception);
        public void TraceWarning(string message) => Write("Warning", message, null);
        public void TraceWarning(Exception exception, string message) => Write("Warning", message, exception);
        public void TraceWarning(Exception exception) => Write("Warning", exception.Message, exception);
        public void TraceError(string message) => Write("Error", message, null);
        public void TraceError(Exception exception, string message) => Write("Error", message, exception);
        public void TraceError(Exception exception) => Write("Error", exception.Message, exception);
        public void TraceError(string message, Exception exception) => Write("Error", message, exception);
        public void TraceFatal(string message) => Write("Fatal", message, null);
        public void TraceFatal(Exception exception, string message) => Write("Fatal", message, exception);

        /// <summary>
        /// The console needs no closing.
        /// </summary>
        public void Dispose()
        {
        }

        private void Write(string level, string message, Exception exception)
        {
            var line = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {m_name}: {message}";
            if (exception != null)
                line += Environment.NewLine + exception;

            lock (s_lock)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}
