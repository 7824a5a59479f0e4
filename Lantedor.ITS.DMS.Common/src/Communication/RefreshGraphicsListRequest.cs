using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to refresh the graphic list of a sign
    /// </summary>
    public class RefreshGraphicsListRequest : RequestBase<RefreshGraphicsListRequestData, RefreshGraphicsListRequest>
    {
    }

    /// <summary>
    /// Request to refresh the graphic list of a sign
    /// </summary>
    public class RefreshGraphicsListRequestData : SerializableBase<RefreshGraphicsListRequestData>
    {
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
