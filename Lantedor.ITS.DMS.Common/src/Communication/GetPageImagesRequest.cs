using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to get of all pages in a message by id
    /// </summary>
    public class GetPageImagesRequest : RequestBase<GetPageImagesRequestData, GetPageImagesRequest>
    {
       
    }
    
     /// <summary>
    /// Request to get all pages in a message by id
    /// </summary>
    public class GetPageImagesRequestData : SerializableBase<GetPageImagesRequestData>
    {
        /// <summary>
        /// The Id of the message
        /// </summary>
        public int MsgId { get; set; }
    }
}
