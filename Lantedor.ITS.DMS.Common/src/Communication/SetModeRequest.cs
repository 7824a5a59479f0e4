/*
 * Pairs a request that carries a sign Guid, the initiating user and a target DMSMode with a
 * response whose data class has no members.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;
    using System;
    using System.Xml.Serialization;

    public class SetModeRequest : RequestBase<SetModeRequestData, SetModeRequest>
    {
    }

    public class SetModeRequestData : SerializableBase<SetModeRequestData>
    {
        public Guid SignId { get; set; }

        public UserInfo User { get; set; }

        /// <summary>
        /// An unset Mode defaults to DMSMode.Offline, because that member has the value 0.
        /// </summary>
        public DMSMode Mode { get; set; }
    }

    public class SetModeResponse : ResponseBase<SetModeResponseData, SetModeResponse>
    {
    }

    public class SetModeResponseData : SerializableBase<SetModeResponseData>
    {
    }
}
