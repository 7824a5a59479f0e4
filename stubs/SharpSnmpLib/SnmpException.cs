// Replacement for Lextm.SharpSnmpLib (not served here): the exception the codec and the transport throw.
using System;

namespace Lextm.SharpSnmpLib
{
    /// <summary>
    /// A malformed or unsupported message, or no answer within the timeout (InnerException is then a
    /// <see cref="TimeoutException"/>).
    /// </summary>
    public class SnmpException : Exception
    {
        public SnmpException(string message) : base(message)
        {
        }

        public SnmpException(string message, Exception inner) : base(message, inner)
        {
        }

        /// <summary>
        /// SNMPv3 is issue [SNMPV3]: its members exist and throw this until then.
        /// </summary>
        internal static NotSupportedException V3NotSupported()
        {
            return new NotSupportedException("SNMPv3 is not supported yet by the SharpSnmpLib replacement; use SNMP version 1 or 2.");
        }
    }
}
