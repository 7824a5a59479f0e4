using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Get list of pixel tests
    /// </summary>
    public class GetPixelTestListRequest : RequestBase<GetPixelTestListRequestData, GetPixelTestListRequest>
    {
    }

    /// <summary>
    /// Get Pixel Test List Request data
    /// </summary>
    public class GetPixelTestListRequestData : SerializableBase<GetPixelTestListRequestData>
    {
        /// <summary>
        /// GUID of the sign
        /// </summary>
        public Guid DmsGuid { get; set; }
    }
}
