/*
 * Pairs a request that names one sign by Guid with a response that returns a DMSInfo. Unlike the
 * sign command messages, this request carries no UserInfo. Its data holds only the sign
 * identifier.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using System;
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;

    public class GetDMSConfigurationRequest : RequestBase<GetDMSConfigurationRequestData, GetDMSConfigurationRequest>
    {
    }

    public class GetDMSConfigurationRequestData : SerializableBase<GetDMSConfigurationRequestData>
    {
        public Guid SignId { get; set; }
    }

    public class GetDMSConfigurationResponse : ResponseBase<GetDMSConfigurationResponseData, GetDMSConfigurationResponse>
    {
    }

    public class GetDMSConfigurationResponseData : SerializableBase<GetDMSConfigurationResponseData>
    {
        /// <summary>
        /// Stays null unless the sender assigns it.
        /// </summary>
        public DMSInfo DMS { get; set; }
    }
}
