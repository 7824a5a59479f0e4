/*
 * Forwards level checks and trace calls one-to-one to an SDK Logger instance. LantedorLogger
 * depends only on the ILantedorLoggerWrapper interface that this class implements.
 * CreateClassLogger builds an instance bound to the SDK logger for a given class. The overloads
 * that take an exception put it before the message, the same order as the SDK calls they forward
 * to.
 */
using System;

namespace Lantedor.ITS.Common.ITSCommon.Logging.Wrappers
{
    using Lantedor.Sdk.Diagnostics.Logging.Core;

    /// <summary>
    /// Thin pass-through over the SDK Logger, kept behind an interface so LantedorLogger can be
    /// given another implementation.
    /// </summary>
    internal class LantedorLoggerWrapper : ILantedorLoggerWrapper
    {
        /// <summary>
        /// Set once in the constructor and never null after it.
        /// </summary>
        private readonly Logger m_logger;

        public bool IsDebugEnabled
        {
            get { return m_logger.IsDebugEnabled; }
        }

        public bool IsErrorEnabled
        {
            get { return m_logger.IsErrorEnabled; }
        }

        public bool IsFatalEnabled
        {
            get { return m_logger.IsFatalEnabled; }
        }

        /// <summary>
        /// LantedorLogger uses this one flag for both its Info and Trace checks.
        /// </summary>
        public bool IsInformationEnabled
        {
            get { return m_logger.IsInformationEnabled; }
        }

        public bool IsWarningEnabled
        {
            get { return m_logger.IsWarningEnabled; }
        }

        public LantedorLoggerWrapper(Logger logger)
        {
            m_logger = logger ?? throw new ArgumentNullException("logger");
        }

        /// <summary>
        /// Creates the SDK class logger for type, wraps it, and returns it as the interface.
        /// </summary>
        public static ILantedorLoggerWrapper CreateClassLogger(Type type)
        {
            return new LantedorLoggerWrapper(Logger.CreateClassLogger(type));
        }

        public void TraceDebug(Exception exception, string message)
        {
            m_logger.TraceDebug(exception, message);
        }

        public void TraceDebug(string message)
        {
            m_logger.TraceDebug(message);
        }

        public void TraceError(Exception exception, string message)
        {
            m_logger.TraceError(exception, message);
        }

        public void TraceError(string message)
        {
            m_logger.TraceError(message);
        }

        public void TraceFatal(Exception exception, string message)
        {
            m_logger.TraceFatal(exception, message);
        }

        public void TraceFatal(string message)
        {
            m_logger.TraceFatal(message);
        }

        public void TraceInformation(Exception exception, string message)
        {
            m_logger.TraceInformation(exception, message);
        }

        public void TraceInformation(string message)
        {
            m_logger.TraceInformation(message);
        }

        public void TraceWarning(Exception exception, string message)
        {
            m_logger.TraceWarning(exception, message);
        }

        public void TraceWarning(string message)
        {
            m_logger.TraceWarning(message);
        }
    }
}
