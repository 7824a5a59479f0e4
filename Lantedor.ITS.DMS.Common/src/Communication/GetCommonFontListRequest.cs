/*
 * Request type for the common font list; its payload type declares no fields of its own, so it
 * carries no extra values.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetCommonFontListRequest : RequestBase<GetCommonFontListRequestData, GetCommonFontListRequest>
    {
    }

    public class GetCommonFontListRequestData : SerializableBase<GetCommonFontListRequestData>
    {
    }

}
