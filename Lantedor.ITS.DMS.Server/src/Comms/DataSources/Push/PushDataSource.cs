/*
 * Abstract base for data sources that receive pushed data through an endpoint. It derives its
 * IDataSource identity (id and name) from the current configuration. Subclasses supply Startup,
 * Shutdown and startup status. Replacing Config restarts the source: under a lock it shuts down,
 * then starts again only when the new configuration is enabled.
 */
using DMSComms;
using Lantedor.ITS.DMS.Common.DataSources;
using System;
using Lantedor.ITS.DMS.Common;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Config;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Contracts;
using Lantedor.ITS.Libs.Platform.RestEndpoint.Helpers;
using Lantedor.Sdk;
using Newtonsoft.Json;

namespace Lantedor.ITS.DMS.Server.Comms.DataSources.Push
{
    public abstract class PushDataSource : IDataSource
    {
        private readonly object m_lock = new object();
        private PushDataSourceConfig m_config;

        public PushDataSource(PushDataSourceConfig config)
        {
            m_config = config;
        }

        public PushDataSourceConfig Config
        {
            get { return m_config; }

            // Shutdown is always called first, even if nothing was running, so subclasses must
            // tolerate a Shutdown without a prior Startup. The lock serializes concurrent config
            // swaps, but the getter reads without it.
            set
            {
                lock (m_lock)
                {
                    m_config = value;

                    Shutdown();

                    if (m_config.Enabled)
                        Startup();
                }
            }
        }

        public abstract string StartupErrorMsg { get; }
        public abstract bool StartupOk { get; }
        public abstract void Shutdown();
        public abstract void Startup();

        #region IDataSource Members

        /// <summary>
        /// This flag is separate from Config.Enabled. Enable and Disable only flip it and never
        /// call Startup or Shutdown.
        /// </summary>
        public bool Enabled { get; set; }

        public void Disable()
        {
            Enabled = false;
        }

        public void Enable()
        {
            Enabled = true;
        }

        /// <summary>
        /// Id and name always come from whichever Config is current, so they change when Config is
        /// replaced.
        /// </summary>
        public Guid GetId()
        {
            return Config.Guid;
        }

        public string GetName()
        {
            return Config.DataSourceName;
        }

        public bool IsEnabled()
        {
            return Enabled;
        }

        #endregion
    }
}
