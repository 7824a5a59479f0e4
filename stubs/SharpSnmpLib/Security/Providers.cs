// Replacement for Lextm.SharpSnmpLib (not served here): the SNMPv3 authentication and privacy providers.
// SNMPv3 is issue [SNMPV3]; until then each of them throws NotSupportedException when created.
namespace Lextm.SharpSnmpLib.Security
{
    public interface IAuthenticationProvider
    {
    }

    public interface IPrivacyProvider
    {
    }

    public sealed class MD5AuthenticationProvider : IAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString phrase)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class SHA1AuthenticationProvider : IAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString phrase)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class SHA256AuthenticationProvider : IAuthenticationProvider
    {
        public SHA256AuthenticationProvider(OctetString phrase)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        private DefaultAuthenticationProvider()
        {
        }

        public static IAuthenticationProvider Instance
        {
            get { throw SnmpException.V3NotSupported(); }
        }
    }

    public sealed class DESPrivacyProvider : IPrivacyProvider
    {
        public DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class AESPrivacyProvider : IPrivacyProvider
    {
        public AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class AES192PrivacyProvider : IPrivacyProvider
    {
        public AES192PrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class AES256PrivacyProvider : IPrivacyProvider
    {
        public AES256PrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            throw SnmpException.V3NotSupported();
        }
    }

    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public DefaultPrivacyProvider(IAuthenticationProvider auth)
        {
            throw SnmpException.V3NotSupported();
        }
    }
}
