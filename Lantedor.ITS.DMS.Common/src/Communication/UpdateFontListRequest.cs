/*
 * Request type that submits a list of FontInfo records, the same record type that the known font
 * infos response returns keyed by Guid.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class UpdateFontListRequest : RequestBase<UpdateFontListRequestData, UpdateFontListRequest>
    {
    }
    
    public class UpdateFontListRequestData : SerializableBase<UpdateFontListRequestData>
    {
        public List<FontInfo> Fonts { get; set; }
    }

}
