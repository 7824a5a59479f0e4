/*
 * Justified parking-zone availability tag "pafull". Parse hands the work to the shared ParseTag
 * extension in AvailabilityTagHelper, which splits on TagSeparator and calls back into
 * GetAvailability and GetCapacity here; both forward to ParkingZoneAvailabilityTagHelper with the
 * injected zone manager and this tag's logger. Because IsJustified is true, the helper always
 * emits left and right justification, even with no description.
 */
using Common.Logging;
using Lantedor.ITS.DMS.Common.Properties;
using Lantedor.ITS.DMS.Common.Contracts;
using System;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.DMS.Common.Multi.Util;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class ParkingZoneAvailabilityFullJustifyTag : CustomTagJustified, IAvailabilityTag
    {
        #region Fields

        private readonly IParkingZoneManager m_parkingZoneManager;

        #endregion Fields

        #region Properties

        public override string TagName => @"pafull";

        protected override string DefaultDescription => @"Availability";

        public override string DefaultValue { get; } = "(20)";

        #endregion Properties

        #region Constructors

        public ParkingZoneAvailabilityFullJustifyTag(IParkingZoneManager parkingZoneManager)
        {
            m_parkingZoneManager = parkingZoneManager;
            // TagSeparator reads this value, so it has to be set before Parse splits the tag.
            Separator = Resources.STE_PARSE_SEPARATOR;
        }

        #endregion Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            return this.ParseTag(tag, out result);
        }

        public bool GetAvailability(Guid entityGuid, out int availability)
        {
            return ParkingZoneAvailabilityTagHelper.GetAvailability(m_parkingZoneManager, Logger, entityGuid, out availability);
        }

        public bool GetCapacity(Guid entityGuid, out int capacity)
        {
            return ParkingZoneAvailabilityTagHelper.GetCapacity(m_parkingZoneManager, Logger, entityGuid, out capacity);
        }

        public string TagSeparator => Separator;
        /// <summary>
        /// A logger is fetched on every access rather than held in a field.
        /// </summary>
        public ILog Logger => LogManager.GetLogger(typeof(ParkingZoneAvailabilityFullJustifyTag));
        public bool IsJustified => true;

        #endregion Public Methods
    }
}
