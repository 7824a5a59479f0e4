// Replacement for Lextm.SharpSnmpLib (not served here): the exception the codec and the transport throw.
using System;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// A malformed or unsupported message, an SNMPv3 report of a failed security check, or no answer within the
    /// timeout (InnerException is then a <see cref="TimeoutException"/>).
    /// </summary>
    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }

        public SnmpException(string message, Exception inner) : base(message, inner)
        {
        }
    }
}
