/*
 * Unjustified parking-zone availability tag "pau". Parse hands the work to the shared ParseTag
 * extension, which splits on TagSeparator and calls back into GetAvailability and GetCapacity,
 * both forwarding to ParkingZoneAvailabilityTagHelper with the injected zone manager. With
 * IsJustified false, justification tags appear only when the tag carries a '?' description piece,
 * so a plain tag yields the bare availability text.
 */
using Common.Logging;
using Lantedor.ITS.DMS.Common.Properties;
using Lantedor.ITS.DMS.Common.Contracts;
using System;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.DMS.Common.Multi.Util;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class ParkingZoneAvailabilityUnformattedTag : CustomTag, IAvailabilityTag
    {
        #region Fields

        private readonly IParkingZoneManager m_parkingZoneManager;

        #endregion Fields

        #region Properties

        /// <summary>
        /// A logger is fetched on every access rather than held in a field.
        /// </summary>
        public ILog Logger => LogManager.GetLogger(typeof(ParkingZoneAvailabilityUnformattedTag));

        public override string TagName => @"pau";

        public override string DefaultValue { get; } = "(20)";

        #endregion Properties

        #region Constructors

        public ParkingZoneAvailabilityUnformattedTag(IParkingZoneManager parkingZoneManager)
        {
            m_parkingZoneManager = parkingZoneManager;
            // TagSeparator reads this value, so it has to be set before Parse splits the tag.
            Separator = Resources.STE_PARSE_SEPARATOR;
        }

        #endregion Constructors

        #region Public Methods

        public bool GetAvailability(Guid entityGuid, out int availability)
        {
            return ParkingZoneAvailabilityTagHelper.GetAvailability(m_parkingZoneManager, Logger, entityGuid, out availability);
        }

        public bool GetCapacity(Guid entityGuid, out int capacity)
        {
            return ParkingZoneAvailabilityTagHelper.GetCapacity(m_parkingZoneManager, Logger, entityGuid, out capacity);
        }

        public override bool Parse(string tag, out string result)
        {
            return this.ParseTag(tag, out result);
        }

        public string TagSeparator => Separator;
        public bool IsJustified => false;

        #endregion Public Methods
    }
}
