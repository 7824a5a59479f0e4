/*
 * Pairs a request that names one sign by Guid with a response that lists Font objects. The only
 * input is the sign identifier.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using System;
    using System.Collections.Generic;
    using DMSComms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;

    public class GetSignFontsRequest : RequestBase<GetSignFontsRequestData, GetSignFontsRequest>
    {
    }

    public class GetSignFontsRequestData : SerializableBase<GetSignFontsRequestData>
    {
        public Guid SignId { get; set; }
    }

    public class GetSignFontsResponse : ResponseBase<GetSignFontsResponseData, GetSignFontsResponse>
    {
    }

    public class GetSignFontsResponseData : SerializableBase<GetSignFontsResponseData>
    {
        /// <summary>
        /// Typed as IEnumerable, so the sender may supply any sequence. It is null when left unset.
        /// </summary>
        public IEnumerable<Font> Fonts { get; set; }
    }
}
