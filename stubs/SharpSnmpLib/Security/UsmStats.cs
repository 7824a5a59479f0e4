// Replacement for Lextm.SharpSnmpLib (not served here): the usmStats counters of RFC 3414 (SNMP-USER-BASED-SM-MIB),
// one of which an SNMPv3 report names as what the message it answers failed.
namespace Lextm.SharpSnmpLib.Security
{
    public static class UsmStats
    {
        private const string Prefix = "1.3.6.1.6.3.15.1.1.";
        private static readonly string[] Names =
        {
            "usmStatsUnsupportedSecLevels", "usmStatsNotInTimeWindows", "usmStatsUnknownUserNames", "usmStatsUnknownEngineIDs",
            "usmStatsWrongDigests", "usmStatsDecryptionErrors"
        };

        public static readonly ObjectIdentifier UnsupportedSecLevels = new ObjectIdentifier(Prefix + "1.0");
        public static readonly ObjectIdentifier NotInTimeWindows = new ObjectIdentifier(Prefix + "2.0");
        public static readonly ObjectIdentifier UnknownUserNames = new ObjectIdentifier(Prefix + "3.0");
        public static readonly ObjectIdentifier UnknownEngineIds = new ObjectIdentifier(Prefix + "4.0");
        public static readonly ObjectIdentifier WrongDigests = new ObjectIdentifier(Prefix + "5.0");
        public static readonly ObjectIdentifier DecryptionErrors = new ObjectIdentifier(Prefix + "6.0");

        /// <summary>
        /// The counter's name, or the dotted OID of any other object.
        /// </summary>
        public static string Name(ObjectIdentifier id)
        {
            var text = id.ToString();
            for (var i = 0; i < Names.Length; i++)
            {
                if (text == Prefix + (i + 1) + ".0")
                {
                    return Names[i];
                }
            }

            return text;
        }
    }
}
