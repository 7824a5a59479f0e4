using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;
using ITSCommon.Communication.Base;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Request to update a tag.
    /// </summary>
    public class UpdateTagsRequest : RequestBase<UpdateTagsRequestData, UpdateTagsRequest>
    {       
    }

    /// <summary>
    /// Tags is not initialized, so it stays null unless set; each DMSTag in it is one tag to save.
    /// </summary>
    public class UpdateTagsRequestData : SerializableBase<UpdateTagsRequestData>
    {
        /// <summary>
        /// List of tags to save
        /// </summary>
        public List<DMSTag> Tags { get; set; }
    }
}
