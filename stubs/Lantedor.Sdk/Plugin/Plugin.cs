// Stand-in for the platform SDK (Lantedor.Sdk): the base of a server plug-in. The platform creates
// the plug-in in its role, loads it, starts it, hands it the queries it supports and disposes it;
// the host calls the public methods below in that order.
using System;
using System.Collections.Generic;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using Lantedor.Sdk.EventsArgs;
using Lantedor.Sdk.Queries;

namespace Lantedor.Sdk.Plugin
{
    public abstract class Plugin : IDisposable
    {
        private readonly Dictionary<string, PluginStateEntry> m_state = new Dictionary<string, PluginStateEntry>();

        protected Plugin()
        {
            Logger = Logger.CreateClassLogger(GetType());
        }

        /// <summary>
        /// Null until the platform loads the plug-in.
        /// </summary>
        public IEngine Engine { get; private set; }

        /// <summary>
        /// The guid of the role the plug-in runs in.
        /// </summary>
        public Guid PluginGuid { get; private set; }

        protected Logger Logger { get; }

        public virtual List<EventType> SupportedEventSubscription { get; } = new List<EventType>();

        public virtual List<ReportQueryType> SupportedQueries => new List<ReportQueryType>();

        [Obsolete("Deprecated by Lantedor SDK")]
        public virtual bool ReceiveAllCustomQueries => false;

        public virtual List<Guid> SupportedCustomReports => new List<Guid>();

        /// <summary>
        /// Raised with each entry the plug-in reports about its state.
        /// </summary>
        public event EventHandler<PluginStateEntry> PluginStateChanged;

        /// <summary>
        /// The latest entry of each source.
        /// </summary>
        public IList<PluginStateEntry> PluginState
        {
            get
            {
                lock (m_state)
                {
                    return new List<PluginStateEntry>(m_state.Values);
                }
            }
        }

        /// <summary>
        /// The platform's side: the plug-in gets its engine and role, then loads.
        /// </summary>
        public void Load(IEngine engine, Guid pluginGuid)
        {
            Engine = engine ?? throw new ArgumentNullException(nameof(engine));
            PluginGuid = pluginGuid;
            OnPluginLoaded();
        }

        /// <summary>
        /// The platform's side: starts a loaded plug-in.
        /// </summary>
        public void Start()
        {
            OnPluginStart();
        }

        /// <summary>
        /// The platform's side: a query of a type the plug-in supports.
        /// </summary>
        public void ReceiveQuery(ReportQueryReceivedEventArgs args)
        {
            OnQueryReceived(args);
        }

        public void CancelQuery(ReportQueryCancelledEventArgs args)
        {
            OnQueryCancelled(args);
        }

        protected abstract void OnPluginLoaded();

        protected abstract void OnPluginStart();

        protected virtual void OnQueryReceived(ReportQueryReceivedEventArgs args)
        {
        }

        protected virtual void OnQueryCancelled(ReportQueryCancelledEventArgs args)
        {
        }

        /// <summary>
        /// An entry replaces the earlier entry of the same source.
        /// </summary>
        protected void ModifyPluginState(PluginStateEntry entry)
        {
            if (entry == null)
                throw new ArgumentNullException(nameof(entry));

            lock (m_state)
            {
                m_state[entry.Source] = entry;
            }

            PluginStateChanged?.Invoke(this, entry);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }
}
