// Stand-in for the platform SDK (Lantedor.Sdk): the platform's licence manager. It holds no
// licences and always refuses; nothing sets it otherwise.
using System;

namespace Lantedor.Sdk
{
    public class LicenseManager
    {
        internal LicenseManager()
        {
        }

        /// <summary>
        /// Always false: no licence is ever granted.
        /// </summary>
        public bool AcquireLicenses(Guid licenseType, int count)
        {
            return false;
        }

        /// <summary>
        /// Nothing was granted, so there is nothing to give back.
        /// </summary>
        public void ReleaseLicenses(Guid licenseType, int count)
        {
        }
    }
}
