using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Get pixel tests list response class for communicating answer to request
    /// </summary>
    public class GetPixelTestListResponse : ResponseBase<GetPixelTestListResponseData, GetPixelTestListResponse>
    {
    }

    /// <summary>
    /// Response data
    /// </summary>
    public class GetPixelTestListResponseData : SerializableBase<GetPixelTestListResponseData>
    {        
        /// <summary>
        /// List of pixel tests
        /// </summary>
        public IList<PixelTestInfo> Tests { get; set; }
    }
}
