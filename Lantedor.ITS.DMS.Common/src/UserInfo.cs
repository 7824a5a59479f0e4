using System;

namespace Lantedor.ITS.DMS.Common
{
    /// <summary>
    ///     User data structure for REST API
    /// </summary>
    public class UserInfo
    {
        /// <summary>
        /// User record exposed through the REST API, identified by Guid and named.
        /// </summary>
        public Guid Guid { get; set; }
        public string Name { get; set; }
    }
}
