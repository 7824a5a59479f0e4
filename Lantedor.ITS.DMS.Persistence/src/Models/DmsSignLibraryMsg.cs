using System;
using System.Diagnostics;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    /// <summary>
    /// Defines the <see cref="DmsSignLibraryMsg" />.
    /// </summary>
    /// <seealso cref="Lantedor.ITS.DMS.Persistence.Models.DbModel" />
    [DebuggerDisplay("Msg : {MsgMulti}")]
    public class DmsSignLibraryMsg : DmsLibraryMsgDbBase
    {
        /// <summary>
        /// Gets or sets the uniqe guid property.
        /// </summary>
        public Guid DmsGuid { get; set; }

        /// <summary>
        /// Gets or sets guid of the library message.
        /// </summary>
        public Guid DmsSignLibraryMsgGuid { get; set; }

        /// <summary>
        /// Gets or sets the guid of the parent library message.
        /// </summary>
        public Guid ParentMsgGuid { get; set; }
    }
}
