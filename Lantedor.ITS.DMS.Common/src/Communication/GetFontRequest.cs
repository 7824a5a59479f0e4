/*
 * Request type asking for one font by its Guid, rather than by an index on a sign.
 */
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System;

namespace Lantedor.ITS.DMS.Common.Communication
{
    public class GetFontRequest : RequestBase<GetFontRequestData, GetFontRequest>
    {
    }

    public class GetFontRequestData : SerializableBase<GetFontRequestData>
    {
        public Guid FontID { get; set; }
    }

}
