using System;
using Lantedor.Sdk;
using Lantedor.Sdk.Entities;

namespace Lantedor.ITS.DMS.Server.Helpers
{
    /// <summary>
    /// Checks a user's privileges on the platform.
    /// </summary>
    public static class SdkAuthHelper
    {
        /// <summary>
        /// False when the guid is no user of the platform.
        /// </summary>
        public static bool IsUserAuthorized(IEngine engine, Guid userId, Guid privilege)
        {
            var user = engine.GetEntity(userId) as User;
            return user != null && user.HasPrivilege(privilege);
        }
    }
}
