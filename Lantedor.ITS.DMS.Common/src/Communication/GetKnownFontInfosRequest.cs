using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to get known font infos
    /// </summary>
    public class GetKnownFontInfosRequest : RequestBase<GetKnownFontInfosRequestData, GetKnownFontInfosRequest>
    {
    }

    /// <summary>
    /// Data of a request to get known font infos
    /// </summary>
    public class GetKnownFontInfosRequestData : SerializableBase<GetKnownFontInfosRequestData>
    {
    }
}
