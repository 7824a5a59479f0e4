/*
 * Pairs a request that carries a sign Guid and the initiating user with a response that carries a
 * DMSStatus. It has the same shape as the blank and reset pairs.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;
    using System;
    using System.Xml.Serialization;

    public class PollSignRequest : RequestBase<PollSignRequestData, PollSignRequest>
    {
    }

    public class PollSignRequestData : SerializableBase<PollSignRequestData>
    {
        /// <summary>
        /// Guid is a value type, so an unset SignId is Guid.Empty rather than null.
        /// </summary>
        public Guid SignId { get; set; }

        public UserInfo User { get; set; }
    }

    public class PollSignResponse : ResponseBase<PollSignResponseData, PollSignResponse>
    {
    }

    public class PollSignResponseData : SerializableBase<PollSignResponseData>
    {
        public DMSStatus Status { get; set; }
    }
}
