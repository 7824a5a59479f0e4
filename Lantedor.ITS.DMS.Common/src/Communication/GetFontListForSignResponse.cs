/*
 * Response type listing the fonts of one sign as DMSComms FontEntry values, the same entry type
 * that the common font list returns.
 */
using DMSComms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetFontListForSignResponse : ResponseBase<GetFontListForSignResponseData, GetFontListForSignResponse>
    {
    }

    public class GetFontListForSignResponseData : SerializableBase<GetFontListForSignResponseData>
    {
        public IEnumerable<FontEntry> Fonts { get; set; }
    }
}
