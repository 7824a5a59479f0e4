/*
 * Pairs a request that carries a sign Guid, the initiating user and one DMSLibraryMsg with a
 * response that carries a DMSStatus. This makes it the only sign command here with a message
 * payload.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;
    using System;
    using System.Xml.Serialization;

    public class SetMessageRequest : RequestBase<SetMessageRequestData, SetMessageRequest>
    {
    }

    public class SetMessageRequestData : SerializableBase<SetMessageRequestData>
    {
        public Guid SignId { get; set; }

        public UserInfo User { get; set; }

        /// <summary>
        /// A single library message; the sign-library update request carries a list of them
        /// instead.
        /// </summary>
        public DMSLibraryMsg Msg { get; set; }
    }

    public class SetMessageResponse : ResponseBase<SetMessageResponseData, SetMessageResponse>
    {
    }

    public class SetMessageResponseData : SerializableBase<SetMessageResponseData>
    {
        public DMSStatus Status { get; set; }
    }
}
