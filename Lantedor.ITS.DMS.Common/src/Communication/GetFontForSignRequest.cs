/*
 * Request type naming one font on one sign: the sign by its Guid and the font by an integer index.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetFontForSignRequest : RequestBase<GetFontForSignRequestData, GetFontForSignRequest>
    {
    }

    public class GetFontForSignRequestData : SerializableBase<GetFontForSignRequestData>
    {
        public Guid SignId { get; set; }

        public int FontIndex { get; set; }
    }

}
