// Replacement for Lextm.SharpSnmpLib (not served here): the header, user-based security parameters and context of
// an SNMPv3 message (RFC 3412 6, RFC 3414 2.4), and how a message is authenticated and its scoped PDU encrypted
// with them, and checked and decrypted when it is received.
using System;
using System.Linq;
using Lextm.SharpSnmpLib.Security;

namespace Lextm.SharpSnmpLib.Messaging
{
    internal sealed class V3Header
    {
        private const int UserBasedSecurityModel = 3;

        internal V3Header(int messageId, int maxSize, Levels levels, OctetString engineId, int engineBoots, int engineTime, OctetString userName,
            OctetString contextName, IPrivacyProvider privacy)
        {
            MessageId = messageId;
            MaxSize = maxSize;
            Levels = levels;
            EngineId = engineId;
            EngineBoots = engineBoots;
            EngineTime = engineTime;
            UserName = userName ?? throw new ArgumentNullException(nameof(userName));
            ContextName = contextName ?? throw new ArgumentNullException(nameof(contextName));
            Privacy = privacy;
        }

        internal int MessageId { get; }

        internal int MaxSize { get; }

        internal Levels Levels { get; }

        /// <summary>
        /// msgAuthoritativeEngineID, which is also the context engine: the agent's, in both directions.
        /// </summary>
        internal OctetString EngineId { get; }

        internal int EngineBoots { get; }

        internal int EngineTime { get; }

        internal OctetString UserName { get; }

        internal OctetString ContextName { get; private set; }

        /// <summary>
        /// The user's providers; null when a received message names an unknown user.
        /// </summary>
        internal IPrivacyProvider Privacy { get; }

        /// <summary>
        /// The usmStats counter of the check that a received message failed; null when it passed.
        /// </summary>
        internal ObjectIdentifier SecurityError { get; private set; }

        /// <summary>
        /// A request of the user to the engine that a discovery report names, at the level of the user's providers.
        /// </summary>
        internal static V3Header ForRequest(VersionCode version, int messageId, OctetString userName, OctetString contextName, IPrivacyProvider privacy,
            int maxMessageSize, ISnmpMessage report)
        {
            var engine = report as SnmpMessage;
            if (version != VersionCode.V3 || engine == null || engine.Version != VersionCode.V3 || engine.EngineId.GetRaw().Length == 0)
            {
                throw new ArgumentException("An SNMPv3 request needs the report of an engine discovery", nameof(report));
            }

            var levels = Levels.Reportable | (privacy.AuthenticationProvider is DefaultAuthenticationProvider ? Levels.None : Levels.Authentication)
                | (privacy is DefaultPrivacyProvider ? Levels.None : Levels.Privacy);
            return new V3Header(messageId, maxMessageSize, levels, engine.EngineId, engine.EngineBoots, engine.EngineTime, userName, contextName, privacy);
        }

        /// <summary>
        /// The answer of the authoritative engine to a request: its message id, user and context, at the given levels.
        /// </summary>
        internal static V3Header ForAnswer(SnmpMessage request, Levels levels, OctetString engineId, int engineBoots, int engineTime)
        {
            var header = request.Header;
            return new V3Header(header.MessageId, Messenger.MaxMessageSize, levels, engineId, engineBoots, engineTime, header.UserName, header.ContextName,
                header.Privacy ?? new DefaultPrivacyProvider(DefaultAuthenticationProvider.Instance));
        }

        /// <summary>
        /// The whole message: the scoped PDU encrypted if the levels say so, then the digest of the message put in.
        /// </summary>
        internal byte[] Encode(SnmpPdu pdu)
        {
            var data = Ber.Encode(SnmpType.Sequence, EngineId.ToBytes(), ContextName.ToBytes(), pdu.ToBytes());
            var privacyParameters = new byte[0];
            if ((Levels & Levels.Privacy) != 0)
            {
                data = new OctetString(Privacy.Encrypt(data, EngineId.GetRaw(), EngineBoots, EngineTime, out privacyParameters)).ToBytes();
            }

            if ((Levels & Levels.Authentication) == 0)
            {
                return Encode(new byte[0], privacyParameters, data);
            }

            var auth = Privacy.AuthenticationProvider;
            var digest = auth.ComputeHash(Encode(new byte[auth.DigestLength], privacyParameters, data), EngineId.GetRaw());
            return Encode(digest, privacyParameters, data);
        }

        private byte[] Encode(byte[] authenticationParameters, byte[] privacyParameters, byte[] data)
        {
            var global = Ber.Encode(SnmpType.Sequence, new Integer32(MessageId).ToBytes(), new Integer32(MaxSize).ToBytes(),
                new OctetString(new[] { (byte)Levels }).ToBytes(), new Integer32(UserBasedSecurityModel).ToBytes());
            var security = Ber.Encode(SnmpType.Sequence, EngineId.ToBytes(), new Integer32(EngineBoots).ToBytes(), new Integer32(EngineTime).ToBytes(),
                UserName.ToBytes(), new OctetString(authenticationParameters).ToBytes(), new OctetString(privacyParameters).ToBytes());
            return Ber.Encode(SnmpType.Sequence, new Integer32((int)VersionCode.V3).ToBytes(), global, Ber.Encode(SnmpType.OctetString, security), data);
        }

        /// <summary>
        /// Reads a whole SNMPv3 message and makes the checks of RFC 3414 3.2 that need no engine of the reader's own:
        /// the user (4), the security level (5), the digest (6) and the decryption (8). A message that fails one comes back
        /// as a <see cref="MalformedMessage"/> with the counter in SecurityError, and its PDU only if it came plain.
        /// </summary>
        internal static SnmpMessage Parse(byte[] bytes, Func<OctetString, IPrivacyProvider> users)
        {
            var message = new BerReader(bytes, 0, bytes.Length).ReadConstructed(SnmpType.Sequence);
            message.ReadData<Integer32>();
            var global = message.ReadConstructed(SnmpType.Sequence);
            var messageId = global.ReadData<Integer32>().ToInt32();
            var maxSize = global.ReadData<Integer32>().ToInt32();
            var flags = global.ReadData<OctetString>().GetRaw();
            if (flags.Length != 1 || (flags[0] & 3) == (int)Levels.Privacy || global.ReadData<Integer32>().ToInt32() != UserBasedSecurityModel)
            {
                throw new SnmpException("Not an SNMPv3 message of the user-based security model");
            }

            var security = message.ReadConstructed(SnmpType.OctetString).ReadConstructed(SnmpType.Sequence);
            var engineId = security.ReadData<OctetString>();
            var engineBoots = security.ReadData<Integer32>().ToInt32();
            var engineTime = security.ReadData<Integer32>().ToInt32();
            var userName = security.ReadData<OctetString>();
            var digest = security.ReadData<OctetString>().GetRaw();
            var digestOffset = security.Position - digest.Length;
            var privacyParameters = security.ReadData<OctetString>().GetRaw();
            SnmpType tag;
            var data = message.Read(out tag);

            var levels = (Levels)flags[0];
            var privacy = users(userName);
            var header = new V3Header(messageId, maxSize, levels, engineId, engineBoots, engineTime, userName, new OctetString(new byte[0]), privacy);
            if (privacy == null)
            {
                header.SecurityError = UsmStats.UnknownUserNames;
            }
            else if (((levels & Levels.Authentication) != 0 && privacy.AuthenticationProvider is DefaultAuthenticationProvider)
                || ((levels & Levels.Privacy) != 0 && privacy is DefaultPrivacyProvider))
            {
                header.SecurityError = UsmStats.UnsupportedSecLevels;
            }
            else if ((levels & Levels.Authentication) != 0)
            {
                var auth = privacy.AuthenticationProvider;
                var zeroed = (byte[])bytes.Clone();
                Array.Clear(zeroed, digestOffset, digest.Length);
                if (digest.Length != auth.DigestLength || !auth.ComputeHash(zeroed, engineId.GetRaw()).SequenceEqual(digest))
                {
                    header.SecurityError = UsmStats.WrongDigests;
                }
            }

            SnmpPdu pdu = null;
            if ((levels & Levels.Privacy) == 0)
            {
                if (tag != SnmpType.Sequence)
                {
                    throw new SnmpException("Expected a plain scoped PDU");
                }

                pdu = header.ReadScopedPdu(new BerReader(data, 0, data.Length));
            }
            else if (header.SecurityError == null)
            {
                try
                {
                    if (tag != SnmpType.OctetString)
                    {
                        throw new SnmpException("Expected an encrypted scoped PDU");
                    }

                    var plain = privacy.Decrypt(data, engineId.GetRaw(), engineBoots, engineTime, privacyParameters);
                    pdu = header.ReadScopedPdu(new BerReader(plain, 0, plain.Length).ReadConstructed(SnmpType.Sequence));
                }
                catch (Exception)
                {
                    // With another key what comes out is no scoped PDU.
                    header.SecurityError = UsmStats.DecryptionErrors;
                }
            }

            return MessageFactory.Create(header, pdu, bytes);
        }

        private SnmpPdu ReadScopedPdu(BerReader scoped)
        {
            scoped.ReadData<OctetString>();
            ContextName = scoped.ReadData<OctetString>();
            return SnmpPdu.Read(scoped);
        }
    }
}
