/*
 * Adapts the Common.Logging AbstractLogger to the SDK logger reached through
 * ILantedorLoggerWrapper. The Is*Enabled properties report the wrapper's level settings.
 * WriteInternal routes each message to the wrapper method for its level and picks the overload
 * that takes an exception when one is given. Trace and Info both go to the information level, Off
 * is dropped, and a level value outside the enum throws.
 */
namespace Lantedor.ITS.Common.ITSCommon.Logging
{
    using System;
    using global::Common.Logging;
    using global::Common.Logging.Factory;
    using Lantedor.ITS.Common.ITSCommon.Logging.Wrappers;

    internal class LantedorLogger : AbstractLogger
    {
        private readonly ILantedorLoggerWrapper m_logger;

        public override bool IsDebugEnabled
        {
            get { return m_logger.IsDebugEnabled; }
        }

        public override bool IsErrorEnabled
        {
            get { return m_logger.IsErrorEnabled; }
        }

        public override bool IsFatalEnabled
        {
            get { return m_logger.IsFatalEnabled; }
        }

        public override bool IsInfoEnabled
        {
            get { return m_logger.IsInformationEnabled; }
        }

        public override bool IsTraceEnabled
        {
            // The wrapper has no trace level, so Trace follows the information setting, which is
            // also where LogMessage sends Trace messages.
            get { return m_logger.IsInformationEnabled; }
        }

        public override bool IsWarnEnabled
        {
            get { return m_logger.IsWarningEnabled; }
        }

        public LantedorLogger(ILantedorLoggerWrapper logger)
        {
            // A null wrapper is rejected here, so the other members can use m_logger without
            // checking it.
            m_logger = logger ?? throw new ArgumentNullException("logger");
        }

        /// <summary>
        /// The AbstractLogger base calls this for each write. A null message throws even when the
        /// level is Off.
        /// </summary>
        protected override void WriteInternal(LogLevel level, object message, Exception exception)
        {
            if (message == null)
                throw new ArgumentNullException("message");

            // If we got a null exception, pass it like a normal message
            if (exception == null)
            {
                LogMessage(level, message.ToString());
            }
            // Otherwise, log the message together with the exception
            else
            {
                LogMessageWithException(level, message.ToString(), exception);
            }
        }

        private void LogMessage(LogLevel level, String message)
        {
            // All, Trace and Info share the information call, and any value outside the enum
            // throws ArgumentOutOfRangeException.
            switch (level)
            {
                case LogLevel.All:
                case LogLevel.Trace:
                case LogLevel.Info:
                    m_logger.TraceInformation(message);
                    break;

                case LogLevel.Debug:
                    m_logger.TraceDebug(message);
                    break;

                case LogLevel.Warn:
                    m_logger.TraceWarning(message);
                    break;

                case LogLevel.Error:
                    m_logger.TraceError(message);
                    break;

                case LogLevel.Fatal:
                    m_logger.TraceFatal(message);
                    break;

                case LogLevel.Off:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("level");

            }
        }

        private void LogMessageWithException(LogLevel level, String message, Exception exception)
        {
            // Matches LogMessage level for level, passing the exception before the message as the
            // wrapper's overloads expect.
            switch (level)
            {
                case LogLevel.All:
                case LogLevel.Trace:
                case LogLevel.Info:
                    m_logger.TraceInformation(exception, message);
                    break;

                case LogLevel.Debug:
                    m_logger.TraceDebug(exception, message);
                    break;

                case LogLevel.Warn:
                    m_logger.TraceWarning(exception, message);
                    break;

                case LogLevel.Error:
                    m_logger.TraceError(exception, message);
                    break;

                case LogLevel.Fatal:
                    m_logger.TraceFatal(exception, message);
                    break;

                case LogLevel.Off:
                    break;

                default:
                    throw new ArgumentOutOfRangeException("level");

            }
        }
    }
}
