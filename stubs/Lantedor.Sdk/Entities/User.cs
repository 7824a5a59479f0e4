// Stand-in for the platform SDK (Lantedor.Sdk): a user of the platform and the privileges granted to it.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk.Entities
{
    public class User : Entity
    {
        private readonly HashSet<Guid> m_privileges = new HashSet<Guid>();

        public User(string name) : base(Guid.NewGuid(), EntityType.User)
        {
            Name = name;
        }

        public bool HasPrivilege(Guid privilege)
        {
            lock (m_privileges)
            {
                return m_privileges.Contains(privilege);
            }
        }

        /// <summary>
        /// The host's side: grants the user a privilege.
        /// </summary>
        public void GrantPrivilege(Guid privilege)
        {
            lock (m_privileges)
            {
                m_privileges.Add(privilege);
            }
        }
    }
}
