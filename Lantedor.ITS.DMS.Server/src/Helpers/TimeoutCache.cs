using System;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Server.Helpers
{
    /// <summary>
    /// Keys kept until their own expiration, and never longer than maxAgeSeconds after they were
    /// added, so a long-lived token is checked again from time to time.
    /// </summary>
    public class TimeoutCache
    {
        private readonly TimeSpan m_maxAge;
        private readonly Dictionary<string, DateTime> m_entries = new Dictionary<string, DateTime>();

        public TimeoutCache(int maxAgeSeconds)
        {
            m_maxAge = TimeSpan.FromSeconds(maxAgeSeconds);
        }

        /// <summary>
        /// expirationUtc is when the key stops being valid.
        /// </summary>
        public void Add(string key, DateTime expirationUtc)
        {
            var latest = DateTime.UtcNow + m_maxAge;
            lock (m_entries)
            {
                m_entries[key] = expirationUtc < latest ? expirationUtc : latest;
            }
        }

        /// <summary>
        /// False for a null key, an unknown key and an expired one; expired keys are dropped.
        /// </summary>
        public bool Contains(string key)
        {
            if (key == null)
            {
                return false;
            }

            lock (m_entries)
            {
                if (!m_entries.TryGetValue(key, out var expiration))
                {
                    return false;
                }

                if (expiration > DateTime.UtcNow)
                {
                    return true;
                }

                m_entries.Remove(key);
                return false;
            }
        }
    }
}
