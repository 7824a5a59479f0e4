// Stand-in for the platform SDK (Lantedor.Sdk): the fixed guids of built-in entities.
using System;

namespace Lantedor.Sdk
{
    public static class SdkGuids
    {
        /// <summary>
        /// The built-in Administrators user group.
        /// </summary>
        public static readonly Guid Administrators = new Guid("00000000-0000-0000-0000-000000000003");
    }
}
