using System;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains the service response to <see cref="GetSimpleTextPlaceholdersRequest"/>. 
    /// </summary>
    public class GetSimpleTextPlaceholdersResponse : ResponseBase<GetSimpleTextPlaceholdersResponseData, GetSimpleTextPlaceholdersResponse>
    {
    }

    /// <summary>
    /// Contains the response data of <see cref="GetSimpleTextPlaceholdersResponse"/>.  
    /// </summary>
    public class GetSimpleTextPlaceholdersResponseData : SerializableBase<GetSimpleTextPlaceholdersResponseData>
    {
        /// <summary>
        /// Gets or sets the simple text placeholders.
        /// </summary>
        public IReadOnlyDictionary<Guid, SimpleText> SimpleTextPlaceholders { get; set; }
    }
}
