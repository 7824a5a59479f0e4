/*
 * Pairs a request with no data fields with a response that lists Font objects. Nothing in the
 * request selects a sign, unlike the sign-font pair that carries a SignId.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using System.Collections.Generic;
    using DMSComms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;

    public class GetKnownFontsRequest : RequestBase<GetKnownFontsRequestData, GetKnownFontsRequest>
    {
    }

    public class GetKnownFontsRequestData : SerializableBase<GetKnownFontsRequestData>
    {
    }

    public class GetKnownFontsResponse : ResponseBase<GetKnownFontsResponseData, GetKnownFontsResponse>
    {
    }

    public class GetKnownFontsResponseData : SerializableBase<GetKnownFontsResponseData>
    {
        /// <summary>
        /// Typed as IEnumerable, so the sender may supply any sequence. It is null when left unset.
        /// </summary>
        public IEnumerable<Font> Fonts { get; set; }
    }
}
