using System.Net;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace DMSComms
{
    /// <summary>
    /// A message as set on or read from a sign: its MULTI text and how it is activated. A new
    /// message is blank, runs with the highest priority (255) and has no end (65535 minutes).
    /// </summary>
    public class DMSMessage
    {
        public DMSMessage()
        {
        }

        public DMSMessage(string multi, bool beaconsActive, string owner)
        {
            Multi = multi;
            BeaconsActive = beaconsActive;
            Owner = owner;
        }

        public string Multi { get; set; } = string.Empty;
        public bool BeaconsActive { get; set; }
        public string Owner { get; set; } = string.Empty;
        public byte Priority { get; set; } = 255;
        public int DurationMins { get; set; } = ushort.MaxValue;

        /// <summary>
        /// Sent in the activation code. Left out when the message is serialized with its status,
        /// because an address object does not round-trip through the serializers.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        public IPAddress OwnerIP { get; set; } = IPAddress.Loopback;

        /// <summary>
        /// A message whose MULTI is empty or only white space blanks the sign.
        /// </summary>
        public bool IsBlank()
        {
            return string.IsNullOrWhiteSpace(Multi);
        }
    }
}
