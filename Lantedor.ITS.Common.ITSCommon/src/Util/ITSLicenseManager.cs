using System;
using Lantedor.Sdk;
using Lantedor.Sdk.Diagnostics.Logging.Core;

namespace Lantedor.ITS.Common.ITSCommon.Util
{
    /// <summary>
    /// Takes and gives back licences through the platform's licence manager, one licence per
    /// entity of the licensed type.
    /// </summary>
    public static class ITSLicenseManager
    {
        /// <summary>
        /// What AcquireLicenses does when the platform refuses.
        /// </summary>
        public enum FailureStrategy
        {
            ThrowException
        }

        private static Logger _logger = Logger.CreateClassLogger(typeof(ITSLicenseManager));

        /// <summary>
        /// Returns true when the platform grants count licences of licenseType; entityType names
        /// what they are for. A refusal is handled as failureStrategy says.
        /// </summary>
        public static bool AcquireLicenses(LicenseManager licenseManager, Guid licenseType, Type entityType, int count, FailureStrategy failureStrategy)
        {
            if (licenseManager.AcquireLicenses(licenseType, count))
            {
                _logger.TraceDebug($"Acquired {count} licence(s) for {entityType.Name}.");
                return true;
            }

            var message = $"Unable to acquire {count} licence(s) for {entityType.Name}: the licence was refused.";
            _logger.TraceError(message);
            if (failureStrategy == FailureStrategy.ThrowException)
            {
                throw new InvalidOperationException(message);
            }
            return false;
        }

        public static void ReleaseLicenses(LicenseManager licenseManager, Guid licenseType, Type entityType, int count)
        {
            licenseManager.ReleaseLicenses(licenseType, count);
            _logger.TraceDebug($"Released {count} licence(s) for {entityType.Name}.");
        }
    }
}
