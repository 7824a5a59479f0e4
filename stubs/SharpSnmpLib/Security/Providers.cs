// Replacement for Lextm.SharpSnmpLib (not served here): the SNMPv3 authentication and privacy providers of the
// user-based security model (RFC 3414): HMAC-MD5-96 and HMAC-SHA-96, HMAC-192-SHA-256 (RFC 7860), DES-CBC, AES-CFB
// (RFC 3826), and AES-192 and AES-256 with their keys extended as the Blumenthal draft does. Own code, written from
// the callers; .NET's hash and cipher classes do the cryptography.
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Threading;

namespace Lextm.SharpSnmpLib.Security
{
    public interface IAuthenticationProvider
    {
        /// <summary>
        /// Bytes of msgAuthenticationParameters: 12 for HMAC-MD5-96 and HMAC-SHA-96, 24 for HMAC-192-SHA-256, 0 without
        /// authentication.
        /// </summary>
        int DigestLength { get; }

        /// <summary>
        /// The key of a password (RFC 3414 A.2.1): the digest of the password repeated over 1 MB; the same for every engine.
        /// </summary>
        byte[] PasswordToKey(byte[] password);

        /// <summary>
        /// A key localized to an engine (RFC 3414 A.2.2): the digest of key, engine id and key. Where
        /// <paramref name="length"/> asks for more (AES-192, AES-256), the digest of all the key so far is appended until
        /// it is long enough.
        /// </summary>
        byte[] LocalizeKey(byte[] key, byte[] engineId, int length);

        /// <summary>
        /// msgAuthenticationParameters of a whole message that holds zeros in their place: its HMAC under the user's key
        /// localized to the authoritative engine, cut to DigestLength bytes.
        /// </summary>
        byte[] ComputeHash(byte[] message, byte[] engineId);
    }

    public interface IPrivacyProvider
    {
        /// <summary>
        /// The user's authentication, whose hash also makes the privacy key.
        /// </summary>
        IAuthenticationProvider AuthenticationProvider { get; }

        /// <summary>
        /// Encrypts a scoped PDU for the authoritative engine; <paramref name="privacyParameters"/> is the salt for the
        /// message's msgPrivacyParameters.
        /// </summary>
        byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters);

        byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters);
    }

    /// <summary>
    /// What the MD5, SHA-1 and SHA-256 authentication providers share; each gives its hash and HMAC.
    /// </summary>
    public abstract class HashAuthenticationProvider : IAuthenticationProvider
    {
        private const int ExpandedPasswordLength = 1048576;
        private readonly Func<HashAlgorithm> _createHash;
        private readonly Func<byte[], HMAC> _createHmac;
        private readonly byte[] _key;

        protected HashAuthenticationProvider(OctetString phrase, Func<HashAlgorithm> createHash, Func<byte[], HMAC> createHmac, int digestLength)
        {
            _createHash = createHash;
            _createHmac = createHmac;
            DigestLength = digestLength;
            _key = PasswordToKey(phrase.GetRaw());
        }

        public int DigestLength { get; }

        public byte[] PasswordToKey(byte[] password)
        {
            if (password.Length == 0)
            {
                throw new ArgumentException("An SNMPv3 password cannot be empty", nameof(password));
            }

            var block = new byte[64];
            using (var hash = _createHash())
            {
                for (var count = 0; count < ExpandedPasswordLength; count += block.Length)
                {
                    for (var i = 0; i < block.Length; i++)
                    {
                        block[i] = password[(count + i) % password.Length];
                    }

                    hash.TransformBlock(block, 0, block.Length, null, 0);
                }

                hash.TransformFinalBlock(block, 0, 0);
                return hash.Hash;
            }
        }

        public byte[] LocalizeKey(byte[] key, byte[] engineId, int length)
        {
            using (var hash = _createHash())
            {
                var result = hash.ComputeHash(key.Concat(engineId).Concat(key).ToArray());
                while (result.Length < length)
                {
                    result = result.Concat(hash.ComputeHash(result)).ToArray();
                }

                return result;
            }
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            using (var hmac = _createHmac(LocalizeKey(_key, engineId, 0)))
            {
                return hmac.ComputeHash(message).Take(DigestLength).ToArray();
            }
        }
    }

    public sealed class MD5AuthenticationProvider : HashAuthenticationProvider
    {
        public MD5AuthenticationProvider(OctetString phrase) : base(phrase, MD5.Create, key => new HMACMD5(key), 12)
        {
        }
    }

    public sealed class SHA1AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA1AuthenticationProvider(OctetString phrase) : base(phrase, SHA1.Create, key => new HMACSHA1(key), 12)
        {
        }
    }

    public sealed class SHA256AuthenticationProvider : HashAuthenticationProvider
    {
        public SHA256AuthenticationProvider(OctetString phrase) : base(phrase, SHA256.Create, key => new HMACSHA256(key), 24)
        {
        }
    }

    /// <summary>
    /// No authentication (noAuthNoPriv).
    /// </summary>
    public sealed class DefaultAuthenticationProvider : IAuthenticationProvider
    {
        private static readonly DefaultAuthenticationProvider _instance = new DefaultAuthenticationProvider();

        private DefaultAuthenticationProvider()
        {
        }

        public static IAuthenticationProvider Instance
        {
            get { return _instance; }
        }

        public int DigestLength
        {
            get { return 0; }
        }

        public byte[] PasswordToKey(byte[] password)
        {
            throw new NotSupportedException("No key without an authentication protocol");
        }

        public byte[] LocalizeKey(byte[] key, byte[] engineId, int length)
        {
            throw new NotSupportedException("No key without an authentication protocol");
        }

        public byte[] ComputeHash(byte[] message, byte[] engineId)
        {
            throw new NotSupportedException("No digest without an authentication protocol");
        }
    }

    /// <summary>
    /// DES-CBC (RFC 3414 8): the first 8 bytes of the localized key are the DES key, the next 8 the pre-IV; the salt is
    /// the engine's boots and a counter of this provider, and the IV the pre-IV XOR the salt.
    /// </summary>
    public sealed class DESPrivacyProvider : IPrivacyProvider
    {
        private readonly byte[] _key;
        private long _salt = Usm.RandomCounter();

        public DESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth)
        {
            AuthenticationProvider = Usm.RequireAuthentication(auth);
            _key = auth.PasswordToKey(phrase.GetRaw());
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            privacyParameters = Usm.BigEndian(engineBoots).Concat(Usm.BigEndian((int)Interlocked.Increment(ref _salt))).ToArray();
            var padded = new byte[(scopedPdu.Length + 7) / 8 * 8];
            Buffer.BlockCopy(scopedPdu, 0, padded, 0, scopedPdu.Length);
            return Transform(padded, engineId, privacyParameters, true);
        }

        public byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters)
        {
            if (privacyParameters.Length != 8 || encrypted.Length % 8 != 0)
            {
                throw new SnmpException("Not DES-CBC encrypted data");
            }

            return Transform(encrypted, engineId, privacyParameters, false);
        }

        private byte[] Transform(byte[] data, byte[] engineId, byte[] salt, bool encrypt)
        {
            var key = AuthenticationProvider.LocalizeKey(_key, engineId, 16);
            using (var des = DES.Create())
            {
                des.Mode = CipherMode.CBC;
                des.Padding = PaddingMode.None;
                des.Key = key.Take(8).ToArray();
                des.IV = key.Skip(8).Take(8).Select((b, i) => (byte)(b ^ salt[i])).ToArray();
                using (var transform = encrypt ? des.CreateEncryptor() : des.CreateDecryptor())
                {
                    return transform.TransformFinalBlock(data, 0, data.Length);
                }
            }
        }
    }

    /// <summary>
    /// AES in 128-bit CFB mode (RFC 3826) with a key of 16, 24 or 32 bytes from the localized key; the salt is a 64-bit
    /// counter of this provider, and the IV the engine's boots and time and the salt.
    /// </summary>
    public abstract class AESPrivacyProviderBase : IPrivacyProvider
    {
        private readonly byte[] _key;
        private readonly int _keyLength;
        private long _salt = Usm.RandomCounter();

        protected AESPrivacyProviderBase(int keyLength, OctetString phrase, IAuthenticationProvider auth)
        {
            AuthenticationProvider = Usm.RequireAuthentication(auth);
            _keyLength = keyLength;
            _key = auth.PasswordToKey(phrase.GetRaw());
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            var salt = Interlocked.Increment(ref _salt);
            privacyParameters = Usm.BigEndian((int)(salt >> 32)).Concat(Usm.BigEndian((int)salt)).ToArray();
            return Cfb(scopedPdu, engineId, engineBoots, engineTime, privacyParameters, true);
        }

        public byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters)
        {
            if (privacyParameters.Length != 8)
            {
                throw new SnmpException("Not AES-CFB encrypted data");
            }

            return Cfb(encrypted, engineId, engineBoots, engineTime, privacyParameters, false);
        }

        /// <summary>
        /// CFB-128 over the AES block cipher: each block is XORed with the cipher of the previous ciphertext block, the
        /// first with the cipher of the IV; the last block may be short.
        /// </summary>
        private byte[] Cfb(byte[] data, byte[] engineId, int engineBoots, int engineTime, byte[] salt, bool encrypt)
        {
            var feedback = Usm.BigEndian(engineBoots).Concat(Usm.BigEndian(engineTime)).Concat(salt).ToArray();
            var stream = new byte[16];
            var result = new byte[data.Length];
            using (var aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Padding = PaddingMode.None;
                aes.Key = AuthenticationProvider.LocalizeKey(_key, engineId, _keyLength).Take(_keyLength).ToArray();
                using (var cipher = aes.CreateEncryptor())
                {
                    for (var block = 0; block < data.Length; block += 16)
                    {
                        cipher.TransformBlock(feedback, 0, 16, stream, 0);
                        var count = Math.Min(16, data.Length - block);
                        for (var i = 0; i < count; i++)
                        {
                            result[block + i] = (byte)(data[block + i] ^ stream[i]);
                        }

                        Buffer.BlockCopy(encrypt ? result : data, block, feedback, 0, count);
                    }
                }
            }

            return result;
        }
    }

    public sealed class AESPrivacyProvider : AESPrivacyProviderBase
    {
        public AESPrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(16, phrase, auth)
        {
        }
    }

    public sealed class AES192PrivacyProvider : AESPrivacyProviderBase
    {
        public AES192PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(24, phrase, auth)
        {
        }
    }

    public sealed class AES256PrivacyProvider : AESPrivacyProviderBase
    {
        public AES256PrivacyProvider(OctetString phrase, IAuthenticationProvider auth) : base(32, phrase, auth)
        {
        }
    }

    /// <summary>
    /// No encryption (noAuthNoPriv or authNoPriv).
    /// </summary>
    public sealed class DefaultPrivacyProvider : IPrivacyProvider
    {
        public DefaultPrivacyProvider(IAuthenticationProvider auth)
        {
            AuthenticationProvider = auth ?? throw new ArgumentNullException(nameof(auth));
        }

        public IAuthenticationProvider AuthenticationProvider { get; }

        public byte[] Encrypt(byte[] scopedPdu, byte[] engineId, int engineBoots, int engineTime, out byte[] privacyParameters)
        {
            throw new NotSupportedException("No encryption without a privacy protocol");
        }

        public byte[] Decrypt(byte[] encrypted, byte[] engineId, int engineBoots, int engineTime, byte[] privacyParameters)
        {
            throw new NotSupportedException("No encryption without a privacy protocol");
        }
    }

    internal static class Usm
    {
        internal static IAuthenticationProvider RequireAuthentication(IAuthenticationProvider auth)
        {
            if (auth == null || auth is DefaultAuthenticationProvider)
            {
                throw new ArgumentException("SNMPv3 encryption needs an authentication protocol", nameof(auth));
            }

            return auth;
        }

        /// <summary>
        /// Where a salt counter starts: at random, so that salts differ across restarts.
        /// </summary>
        internal static long RandomCounter()
        {
            var bytes = new byte[8];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return BitConverter.ToInt64(bytes, 0);
        }

        internal static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }
    }
}
