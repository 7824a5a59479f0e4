using System;
using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Server.Util
{
    /// <summary>
    /// A poll of one sign in the polling queue; a sign is queued once at a time.
    /// </summary>
    public class DmsPollAction : IQueueableAction
    {
        private readonly DMS m_sign;
        private readonly UserInfo m_user;

        /// <summary>
        /// user is who asked for the poll; null for the plug-in's own polls.
        /// </summary>
        public DmsPollAction(DMS sign, UserInfo user)
        {
            m_sign = sign ?? throw new ArgumentNullException(nameof(sign));
            m_user = user;
        }

        public Guid Identifier => m_sign.Id;

        public string Description => $"Poll of sign {m_sign}";

        public void Execute()
        {
            m_sign.PollNow(m_user);
        }
    }
}
