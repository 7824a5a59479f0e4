// Stand-in for the platform SDK (Lantedor.Sdk): the privileges of the logged-on user.
using System;
using System.Collections.Concurrent;

namespace Lantedor.Sdk
{
    /// <summary>
    /// Answers whether the logged-on user holds a privilege. The stand-in's user holds none until
    /// the host grants them.
    /// </summary>
    public class SecurityManager
    {
        private readonly ConcurrentDictionary<Guid, bool> m_granted = new ConcurrentDictionary<Guid, bool>();

        public bool IsPrivilegeGranted(Guid privilege)
        {
            return m_granted.ContainsKey(privilege);
        }

        /// <summary>
        /// The host's side: gives the logged-on user a privilege.
        /// </summary>
        public void GrantPrivilege(Guid privilege)
        {
            m_granted[privilege] = true;
        }
    }
}
