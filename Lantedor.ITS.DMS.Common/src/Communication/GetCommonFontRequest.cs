/*
 * Request type asking for one common font, chosen by the integer FontIndex carried in its
 * serializable payload.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetCommonFontRequest : RequestBase<GetCommonFontRequestData, GetCommonFontRequest>
    {
    }

    public class GetCommonFontRequestData : SerializableBase<GetCommonFontRequestData>
    {
        public int FontIndex { get; set; }
    }

}
