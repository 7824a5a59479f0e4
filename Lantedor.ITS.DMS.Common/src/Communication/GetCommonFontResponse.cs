/*
 * Response type that answers the common font request with a single DMSComms Font object held in
 * its payload.
 */
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetCommonFontResponse : ResponseBase<GetCommonFontResponseData, GetCommonFontResponse>
    {
    }

    public class GetCommonFontResponseData : SerializableBase<GetCommonFontResponseData>
    {
        public Font Font { get; set; }
    }
}
