/*
 * Pairs a request that carries a sign Guid and the initiating user with a response that carries a
 * DMSStatus. Only the type names distinguish it from the poll pair.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;
    using System;
    using System.Xml.Serialization;

    public class ResetSignRequest : RequestBase<ResetSignRequestData, ResetSignRequest>
    {
    }

    public class ResetSignRequestData : SerializableBase<ResetSignRequestData>
    {
        public Guid SignId { get; set; }

        /// <summary>
        /// A reference type, so it is null unless the sender sets it.
        /// </summary>
        public UserInfo User { get; set; }
    }

    public class ResetSignResponse : ResponseBase<ResetSignResponseData, ResetSignResponse>
    {
    }

    public class ResetSignResponseData : SerializableBase<ResetSignResponseData>
    {
        public DMSStatus Status { get; set; }
    }
}
