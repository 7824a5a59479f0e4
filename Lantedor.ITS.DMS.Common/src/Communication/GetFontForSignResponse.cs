/*
 * Response type that answers the per-sign font request with a single DMSComms Font object in its
 * payload.
 */
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetFontForSignResponse : ResponseBase<GetFontForSignResponseData, GetFontForSignResponse>
    {
    }

    public class GetFontForSignResponseData : SerializableBase<GetFontForSignResponseData>
    {
        public Font Font { get; set; }
    }
}
