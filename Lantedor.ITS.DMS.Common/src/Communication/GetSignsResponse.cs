using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the available signs
    /// </summary>
    public class GetSignsResponse : ResponseBase<GetSignsResponseData, GetSignsResponse>
    {
    }

    /// <summary>
    /// Contains the available signs
    /// </summary>
    public class GetSignsResponseData : SerializableBase<GetSignsResponseData>
    {
        /// <summary>
        /// The available signs if there are any
        /// </summary>
        public IEnumerable<DMSInfo> Signs { get; set; }
    }
}
