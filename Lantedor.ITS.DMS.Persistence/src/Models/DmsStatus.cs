/*
 * Last known state of one sign, keyed by its entity guid. It holds the current mode, the last
 * communication time, the current message, and a custom message with its priority, beacons and
 * selected flags. ToString shows only the guid.
 */
using System;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class DmsStatus : DbModel
    {
        public Guid DmsEntityGuid { get; set; }

        public int DmsCurrentMode { get; set; }

        public DateTime DmsLastCommTime { get; set; }

        public string DmsCurrentMsgMulti { get; set; }

        public string DmsCustomMsgMulti { get; set; }

        public byte DmsCustomMsgPriority { get; set; }

        public bool DmsCustomMsgBeacons { get; set; }

        public bool DmsCustomMsgSelected { get; set; }

        public override string ToString() => $"DmsStatus: {DmsEntityGuid}";
    }
}
