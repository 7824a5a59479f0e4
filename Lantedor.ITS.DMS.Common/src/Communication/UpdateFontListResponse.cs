/*
 * Response type for the font list update; its payload type declares no fields of its own.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class UpdateFontListResponse : ResponseBase<UpdateFontListResponseData, UpdateFontListResponse>
    {
    }

    public class UpdateFontListResponseData : SerializableBase<UpdateFontListResponseData>
    {
    }
}
