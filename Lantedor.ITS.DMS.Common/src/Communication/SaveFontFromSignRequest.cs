/*
 * Request type to save one font of a sign; it names the sign by Guid and the font by integer
 * index, and carries a FilePath string.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class SaveFontFromSignRequest : RequestBase<SaveFontFromSignRequestData, SaveFontFromSignRequest>
    {
    }

    public class SaveFontFromSignRequestData : SerializableBase<SaveFontFromSignRequestData>
    {
        public Guid SignId { get; set; }

        public int FontIndex { get; set; }

        public string FilePath { get; set; }
    }
}
