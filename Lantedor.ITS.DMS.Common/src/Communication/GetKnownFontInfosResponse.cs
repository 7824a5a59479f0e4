using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains all the known font infos requested
    /// </summary>
    public class GetKnownFontInfosResponse : ResponseBase<GetKnownFontInfosResponseData, GetKnownFontInfosResponse>
    {
    }

    /// <summary>
    /// Contains the requested font infos
    /// </summary>
    public class GetKnownFontInfosResponseData : SerializableBase<GetKnownFontInfosResponseData>
    {
        /// <summary>
        /// The font infos indexed by guid
        /// </summary>
        public Dictionary<Guid, FontInfo> FontInfos { get; set; } = new Dictionary<Guid, FontInfo>();
    }
}
