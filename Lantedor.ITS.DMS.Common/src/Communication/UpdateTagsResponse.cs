using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Response to updating tags.
    /// </summary>
    public class UpdateTagsResponse : ResponseBase<UpdateTagsResponseData, UpdateTagsResponse>
    {       
    }

    /// <summary>
    /// Responds to a request to update tags
    /// </summary>
    public class UpdateTagsResponseData : SerializableBase<UpdateTagsResponseData>
    {      
    }
}
