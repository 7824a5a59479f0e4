// Stand-in for the platform SDK (Lantedor.Sdk): groups changes to entities so that they take
// effect together or not at all.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk
{
    /// <summary>
    /// One transaction at a time for the whole engine. While it is open, the entity events of the
    /// changes made are held until the commit; a rollback undoes the changes, newest first, and
    /// drops their events. Outside a transaction each change's event is raised at once.
    /// </summary>
    public class TransactionManager
    {
        private readonly object m_lock = new object();
        private List<Action> m_undos;
        private List<Action> m_notifications;

        internal TransactionManager()
        {
        }

        /// <summary>
        /// Throws when a transaction is already open.
        /// </summary>
        public void CreateTransaction()
        {
            lock (m_lock)
            {
                if (m_undos != null)
                    throw new InvalidOperationException("A transaction is already open.");

                m_undos = new List<Action>();
                m_notifications = new List<Action>();
            }
        }

        public void CommitTransaction()
        {
            List<Action> notifications;
            lock (m_lock)
            {
                notifications = m_notifications ?? throw new InvalidOperationException("No transaction is open.");
                m_undos = null;
                m_notifications = null;
            }

            foreach (var notify in notifications)
                notify();
        }

        /// <summary>
        /// A commit here cannot fail, so there is never anything to roll back.
        /// </summary>
        public void CommitTransaction(bool rollBackOnFailure)
        {
            CommitTransaction();
        }

        public void RollbackTransaction()
        {
            List<Action> undos;
            lock (m_lock)
            {
                undos = m_undos ?? throw new InvalidOperationException("No transaction is open.");
                m_undos = null;
                m_notifications = null;
            }

            for (var i = undos.Count - 1; i >= 0; i--)
                undos[i]();
        }

        /// <summary>
        /// A change just made: its undo is kept and its event held while a transaction is open,
        /// else the event is raised now.
        /// </summary>
        internal void Record(Action undo, Action notify)
        {
            lock (m_lock)
            {
                if (m_undos != null)
                {
                    m_undos.Add(undo);
                    m_notifications.Add(notify);
                    return;
                }
            }

            notify();
        }
    }
}
