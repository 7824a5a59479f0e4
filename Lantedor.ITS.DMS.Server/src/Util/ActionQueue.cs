/*
 * Schedules queued work by identifier. Enqueue appends to a waiting list, a timer moves actions
 * from its head onto pool tasks, and each task removes its identifier from the in-progress set
 * when it ends. One lock guards both collections, the limit check and the disposed flag, so the
 * timer callback, Enqueue and finishing tasks never see them half-changed. A place that frees up
 * is filled only at the next tick, not when the task ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Lantedor.ITS.DMS.Server.Contracts;

namespace Lantedor.ITS.DMS.Server.Util
{
    /// <summary>
    /// Runs queued actions in the order they were queued, on pool threads, with at most
    /// MaxInProgress running at once. Every interval the queue starts as many waiting actions as
    /// there are free places. An action whose Identifier is already waiting or running is refused.
    /// </summary>
    public sealed class ActionQueue : IActionQueue
    {
        private static readonly ILog m_logger = LogManager.GetLogger(typeof(ActionQueue));
        private readonly LinkedList<IQueueableAction> m_waiting = new LinkedList<IQueueableAction>();
        private readonly HashSet<Guid> m_inProgress = new HashSet<Guid>();
        private readonly object m_lock = new object();
        private readonly Timer m_timer;
        private int m_maxInProgress = 1;
        private bool m_disposed;

        public ActionQueue(TimeSpan interval)
        {
            // The first tick comes one interval after construction, so nothing starts before then,
            // even if actions are already queued.
            m_timer = new Timer(StartWaitingActions, null, interval, interval);
        }

        public int Size
        {
            get
            {
                lock (m_lock)
                {
                    return m_waiting.Count;
                }
            }
        }

        /// <summary>
        /// At least one action always runs.
        /// </summary>
        public int MaxInProgress
        {
            get { return m_maxInProgress; }
            // Example: setting 0 or -3 makes the limit 1.
            set { m_maxInProgress = Math.Max(1, value); }
        }

        public bool Enqueue(IQueueableAction action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            lock (m_lock)
            {
                // An identifier is refused while it is waiting or running, and can be queued again
                // once its action ends. A disposed queue refuses everything. The waiting check
                // walks the whole list.
                if (m_disposed || m_inProgress.Contains(action.Identifier) || m_waiting.Any(a => a.Identifier == action.Identifier))
                {
                    return false;
                }

                m_waiting.AddLast(action);
                return true;
            }
        }

        public override string ToString()
        {
            lock (m_lock)
            {
                return $"{m_waiting.Count} waiting, {m_inProgress.Count} in progress (at most {m_maxInProgress})";
            }
        }

        public void Dispose()
        {
            lock (m_lock)
            {
                m_disposed = true;
                // Running tasks are neither waited for nor cancelled; only actions that never
                // started are dropped.
                m_waiting.Clear();
            }

            m_timer.Dispose();
        }

        private void StartWaitingActions(object state)
        {
            lock (m_lock)
            {
                // Example: with a limit of 2, one action running and four waiting, one tick starts
                // one action and three keep waiting. The lock also stops overlapping timer
                // callbacks from exceeding the limit.
                while (!m_disposed && m_waiting.Count > 0 && m_inProgress.Count < m_maxInProgress)
                {
                    var action = m_waiting.First.Value;
                    m_waiting.RemoveFirst();
                    // The identifier is marked in progress under the same lock that removes it
                    // from the waiting list, so Enqueue cannot accept a duplicate in between.
                    m_inProgress.Add(action.Identifier);
                    Task.Run(() => Run(action));
                }
            }
        }

        private void Run(IQueueableAction action)
        {
            try
            {
                action.Execute();
            }
            catch (Exception ex)
            {
                m_logger.Error($"Queued action '{action.Description}' failed.", ex);
            }
            finally
            {
                lock (m_lock)
                {
                    // Releasing in finally means a throwing action still frees its place, and its
                    // identifier can be queued again.
                    m_inProgress.Remove(action.Identifier);
                }
            }
        }
    }
}
