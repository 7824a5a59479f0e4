/*
 * Pairs a request type with a serializable payload that names a sign by its Guid and a font on
 * that sign by integer index.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class DeleteFontFromSignRequest : RequestBase<DeleteFontFromSignRequestData, DeleteFontFromSignRequest>
    {
    }

    public class DeleteFontFromSignRequestData : SerializableBase<DeleteFontFromSignRequestData>
    {
        public Guid SignId { get; set; }

        public int FontIndex { get; set; }
    }
}
