using System;
using System.Collections.Generic;
using ITSCommon.Serialization;

namespace Lantedor.ITS.DMS.Common.Communication
{
    /// <summary>
    /// Contains all the information to activate or deactivate to/from DMSes
    /// </summary>
    public class TagRequestData : SerializableBase<TagRequestData>
    {
        /// <summary>
        /// List of Entity GUIDS for the sign
        /// </summary>
        public IEnumerable<Guid> Signs { get; set; } = new List<Guid>();

        /// <summary>
        /// Name of the tag
        /// </summary>
        public string TagName { get; set; }

        /// <summary>
        /// Tag Id
        /// </summary>
        public int TagId { get; set; }

        /// <summary>
        /// Info of the user performing the request
        /// </summary>
        public UserInfo User { get; set; }
    }
}
