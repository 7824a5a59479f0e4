/*
 * Pairs a request that carries a sign Guid and the initiating UserInfo with a response that
 * carries a DMSStatus. Each data class is wrapped by a base request or response type that takes
 * the data type and the wrapper class itself as type arguments.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using System;
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;

    public class BlankSignRequest : RequestBase<BlankSignRequestData, BlankSignRequest>
    {
    }

    public class BlankSignRequestData : SerializableBase<BlankSignRequestData>
    {
        public Guid SignId { get; set; }

        public UserInfo User { get; set; }
    }

    public class BlankSignResponse : ResponseBase<BlankSignResponseData, BlankSignResponse>
    {
    }

    public class BlankSignResponseData : SerializableBase<BlankSignResponseData>
    {
        public DMSStatus Status { get; set; }
    }
}
