using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the available dms tags
    /// </summary>
    public class GetTagsResponse : ResponseBase<GetTagsResponseData, GetTagsResponse>
    {
    }

    /// <summary>
    /// Contains the available dms tags
    /// </summary>
    public class GetTagsResponseData : SerializableBase<GetTagsResponseData>
    {
        
        /// <summary>
        /// The available dms tags if there are any
        /// </summary>
        public List<DMSTag> Tags { get; set; } 

    }
}
