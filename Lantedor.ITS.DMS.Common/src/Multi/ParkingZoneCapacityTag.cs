/*
 * Resolves a tag of the form pzcap:<zone GUID> into the configured capacity of that parking zone,
 * looked up through the injected zone manager. Parse throws on a blank tag and returns false with
 * an error log when the tag does not have exactly two pieces, the ID is not a GUID, or the manager
 * knows no such zone.
 */
using System;
using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class ParkingZoneCapacityTag : CustomTag
    {
        #region Fields

        /// <summary>
        /// Entries from this class are logged under the ParkingZoneOccupancyTag type name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ParkingZoneOccupancyTag));

        private readonly IParkingZoneManager m_parkingZoneManager;

        #endregion Fields

        #region Properties

        public override string TagName { get; } = "pzcap";

        #endregion Properties

        #region Constructors

        public ParkingZoneCapacityTag(IParkingZoneManager parkingZoneManager)
        {
            m_parkingZoneManager = parkingZoneManager;
        }

        #endregion Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new InvalidOperationException("tag must not be null or empty");
            }

            result = string.Empty;

            var parts = tag.Split(':');
            // Exactly two pieces are required, so a tag with no ID and one with extra pieces such
            // as "pzcap:<guid>:x" are both rejected.
            if (parts.Length != 2)
            {
                Logger.Error($@"Unable to parse Parking Zone ID from tag: {tag}");
                return false;
            }

            if (!Guid.TryParse(parts[1], out var guid))
            {
                Logger.Error($@"Invalid Parking Zone ID: {parts[1]}");
                return false;
            }

            // Check parking zone manager to make certain lot is configured
            var pzone = m_parkingZoneManager.GetParkingZone(guid);

            // A null zone means the GUID parsed but no such zone is configured in the manager.
            if (pzone == null)
            {
                Logger.Error($@"Unrecognized parking zone ID: {guid}");
                return false;
            }

            // The capacity is written as a bare number with no justification or color tags.
            result = $@"{pzone.Capacity}";

            return true;
        }

        #endregion Public Methods
    }
}
