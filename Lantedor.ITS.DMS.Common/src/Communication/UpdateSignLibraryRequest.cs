/*
 * Pairs a request that carries a sign Guid, the initiating user and a list of DMSLibraryMsg with a
 * response whose data class has no members. The list may be empty or null, since no check is made
 * here.
 */
namespace Lantedor.ITS.DMS.Common.Communication
{
    using Lantedor.ITS.DMS.Common.Dms;
    using ITSCommon.Communication.Base;
    using ITSCommon.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Xml.Serialization;

    public class UpdateSignLibraryRequest : RequestBase<UpdateSignLibraryRequestData, UpdateSignLibraryRequest>
    {
    }

    public class UpdateSignLibraryRequestData : SerializableBase<UpdateSignLibraryRequestData>
    {
        public Guid SignId { get; set; }

        public UserInfo User { get; set; }

        /// <summary>
        /// A concrete List rather than IEnumerable, so a receiver can index into it or modify it.
        /// </summary>
        public List<DMSLibraryMsg> Messages { get; set; }
    }

    public class UpdateSignLibraryResponse : ResponseBase<UpdateSignLibraryResponseData, UpdateSignLibraryResponse>
    {
    }

    public class UpdateSignLibraryResponseData : SerializableBase<UpdateSignLibraryResponseData>
    {
    }
}
