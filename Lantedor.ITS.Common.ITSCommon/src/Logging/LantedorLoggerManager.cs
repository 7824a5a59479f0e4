namespace Lantedor.ITS.Common.ITSCommon.Logging
{
    using System;
    using global::Common.Logging;
    using Lantedor.ITS.Common.ITSCommon.Logging.Wrappers;

    /// <summary>
    /// Routes Common.Logging to the platform logger: every ILog obtained after Initialize writes
    /// through a LantedorLogger.
    /// </summary>
    public static class LantedorLoggerManager
    {
        public static void Initialize()
        {
            LogManager.Adapter = new LantedorLoggerFactoryAdapter();
        }
    }

    /// <summary>
    /// Gives each class a LantedorLogger over its own platform class logger.
    /// </summary>
    internal class LantedorLoggerFactoryAdapter : ILoggerFactoryAdapter
    {
        public ILog GetLogger(Type type)
        {
            return new LantedorLogger(LantedorLoggerWrapper.CreateClassLogger(type));
        }

        /// <summary>
        /// Platform loggers are made per class only, so a logger asked for by name is refused.
        /// </summary>
        public ILog GetLogger(string key)
        {
            throw new NotSupportedException("Platform loggers are created per class; use LogManager.GetLogger(Type).");
        }
    }
}
