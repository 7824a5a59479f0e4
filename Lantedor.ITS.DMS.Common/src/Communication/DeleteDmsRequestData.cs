using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Deletes a previously existing DMS GUID.
    /// </summary>
    public class DeleteDmsRequestData : SerializableBase<DeleteDmsRequestData>
    {
        /// <summary>
        /// Unique identifier assigned to each DMS
        /// </summary>
        public Guid DmsGuid { get; set; }

        /// <summary>
        /// Info of the user performing the request
        /// </summary>
        public UserInfo User { get; set; }
    }
}
