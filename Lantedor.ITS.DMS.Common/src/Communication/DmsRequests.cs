using System;
using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Create DMS request class
    /// </summary>
    public class CreateDmsRequest : RequestBase<CreateDmsRequestData, CreateDmsRequest>
    {
    }

    /// <summary>
    /// Create DMS request class
    /// </summary>
    public class CreateDmsRequestData : SerializableBase<CreateDmsRequestData>
    {
        /// <summary>
        /// Sign name
        /// </summary>
        public string DmsName { get; set; }

        /// <summary>
        /// Info of the user performing the request
        /// </summary>
        public UserInfo User { get; set; }

        /// <summary>
        /// DMs model
        /// </summary>
        public DmsModel Model { get; set; }

        /// <summary>
        /// GUID of the area when the dms si to be located
        /// </summary>
        public Guid ParentAreaGuid { get; set; } = Guid.Empty;
    }
}

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Create DMS response class
    /// </summary>
    public class CreateDmsResponse : ResponseBase<CreateDmsResponseData, CreateDmsResponse>
    {
        
    }
    
    /// <summary>
    /// Create DMS response data class
    /// </summary>
    public class CreateDmsResponseData : SerializableBase<CreateDmsResponseData>
    {
        /// <summary>
        /// Entity GUID of the created DMS
        /// </summary>
        public Guid EntityGuid { get; set; }
    }
}
