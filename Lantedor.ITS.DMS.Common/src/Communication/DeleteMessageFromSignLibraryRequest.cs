using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to delete a message from a sign
    /// </summary>
    public class DeleteMessageFromSignLibraryRequest : RequestBase<DeleteMessageFromSignLibraryRequestData, DeleteMessageFromSignLibraryRequest>
    {
    }

    /// <summary>
    /// Request to delete a message from a sign
    /// </summary>
    public class DeleteMessageFromSignLibraryRequestData : SerializableBase<DeleteMessageFromSignLibraryRequestData>
    {
        /// <summary>
        /// Id of the message
        /// </summary>
        public Guid MessageId { get; set; }

        /// <summary>
        /// Id of the sign
        /// </summary>
        public Guid SignId { get; set; }

        /// <summary>
        /// Information on the user and the source software making the request
        /// </summary>
        public UserInfo User { get; set; }
    }
}
