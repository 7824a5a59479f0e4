/*
 * Writes an info line with the target's current text form on a timer thread every interval, the
 * first one interval after construction, until Dispose stops the timer.
 */
using System;
using System.Threading;
using Common.Logging;

namespace Lantedor.ITS.DMS.Server.Util
{
    /// <summary>
    /// Logs an object's text form, after a prefix, once per interval until disposed.
    /// </summary>
    public sealed class PeriodicObjectLogger : IDisposable
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(PeriodicObjectLogger));
        private readonly object m_target;
        private readonly string m_prefix;
        private readonly Timer m_timer;

        public PeriodicObjectLogger(object target, string prefix, TimeSpan interval)
        {
            m_target = target ?? throw new ArgumentNullException(nameof(target));
            m_prefix = prefix;
            // The target's ToString runs on a pool thread on each tick; a null prefix prints as
            // empty.
            m_timer = new Timer(state => m_logger.Info($"{m_prefix} {m_target}"), null, interval, interval);
        }

        public void Dispose()
        {
            m_timer.Dispose();
        }
    }
}
