/*
 * Request type to load one font from a sign; it carries the sign's Guid, the requesting user's
 * UserInfo and the font's integer index.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class LoadFontFromSignRequest : RequestBase<LoadFontFromSignRequestData, LoadFontFromSignRequest>
    {
    }

    public class LoadFontFromSignRequestData : SerializableBase<LoadFontFromSignRequestData>
    {
        public Guid SignId { get; set; }
        public UserInfo User { get; set; }
        public int FontIndex { get; set; }
    }

}
