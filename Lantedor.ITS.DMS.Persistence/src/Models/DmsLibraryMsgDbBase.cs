using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    /// <summary>
    /// Shared columns of library messages held per role and per sign.
    /// </summary>
    public class DmsLibraryMsgDbBase : DbModel
    {
        /// <summary>
        /// Display name
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Category name.
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Rank.
        /// </summary>
        public int Rank { get; set; }

        /// <summary>
        /// Priority property.
        /// </summary>
        public bool Priority { get; set; }

        /// <summary>
        /// True, if the message library item is selected.
        /// </summary>
        public bool Selected { get; set; }

        /// <summary>
        /// Is it active.
        /// </summary>
        public bool Activated { get; set; }

        /// <summary>
        /// Become beacons true or false
        /// </summary>
        public bool MsgBeaconsActive { get; set; }

        /// <summary>
        /// Duration in minutes.
        /// </summary>
        public int MsgDurationMins { get; set; }

        /// <summary>
        /// Multistring of the message.
        /// </summary>
        public string MsgMulti { get; set; }

        /// <summary>
        /// Message owner name.
        /// </summary>
        public string MsgOwner { get; set; }

        /// <summary>
        /// Message owner IP.
        /// </summary>
        public string MsgOwnerIpJson { get; set; }

        /// <summary>
        /// Message priority.
        /// </summary>
        public byte MsgPriority { get; set; }

        /// <summary>
        /// List of Tags for the library item.
        /// </summary>
        public IList<DmsTag> Tags { get; } = new List<DmsTag>();
    }
}
