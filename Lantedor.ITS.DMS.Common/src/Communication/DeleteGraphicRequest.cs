using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to delete a graphic from a sign
    /// </summary>
    public class DeleteGraphicRequest : RequestBase<DeleteGraphicRequestData, DeleteGraphicRequest>
    {
    }

    /// <summary>
    /// Request to delete a graphic from a sign
    /// </summary>
    public class DeleteGraphicRequestData : SerializableBase<DeleteGraphicRequestData>
    {
        /// <summary>
        /// Id of the sign
        /// </summary>
        public Guid SignId { get; set; }

        /// <summary>
        /// User information
        /// </summary>
        public UserInfo User { get; set; }

        /// <summary>
        /// Index of the graphic
        /// </summary>
        public int GraphicIndex { get; set; }
    }
}
