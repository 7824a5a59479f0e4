/*
 * Response type that returns the single DMSComms Font asked for by Guid in the font request.
 */
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetFontResponse : ResponseBase<GetFontResponseData, GetFontResponse>
    {
    }

    public class GetFontResponseData : SerializableBase<GetFontResponseData>
    {
        public Font Font { get; set; }
    }
}
