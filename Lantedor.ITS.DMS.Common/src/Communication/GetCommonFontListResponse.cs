/*
 * Response type whose payload returns the common font list as a sequence of FontEntry values from
 * the DMSComms namespace.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;
using DMSComms;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetCommonFontListResponse : ResponseBase<GetCommonFontListResponseData, GetCommonFontListResponse>
    {
    }

    public class GetCommonFontListResponseData : SerializableBase<GetCommonFontListResponseData>
    {
        public IEnumerable<FontEntry> FontEntries { get; set; }
    }
}
