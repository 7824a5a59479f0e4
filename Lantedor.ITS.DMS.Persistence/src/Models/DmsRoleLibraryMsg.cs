using System;
using System.Diagnostics;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    /// <summary>
    /// Defines the DmsRoleLibraryMsg.
    /// </summary>
    /// <seealso cref="Lantedor.ITS.DMS.Persistence.Models.DbModel" />
    [DebuggerDisplay("Msg : {MsgMulti}")]
    public class DmsRoleLibraryMsg : DmsLibraryMsgDbBase
    {
        /// <summary>
        /// Gets or sets guid of the library message.
        /// </summary>
        public Guid LibraryMsgGuid { get; set; }
    }
}
