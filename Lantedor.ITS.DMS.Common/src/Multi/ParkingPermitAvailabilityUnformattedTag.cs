using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.DMS.Common.Multi.Util;
using Lantedor.ITS.DMS.Common.Properties;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Availability tag that will return the parking spot availability from Free Flow parking permits.
    /// The [jl] attributes are not returned to the caller.  This tag is intended to be wrapped by other tags that
    /// specify their own justifications.  One such tag is the <see cref="ParkingPermitAvailabilityFullJustifyTag"/>.
    /// </summary>
    public class ParkingPermitAvailabilityUnformattedTag : CustomTag, IAvailabilityTag
    {
        private readonly IParkingZoneManager m_parkingZoneManager;

        /// <summary>
        /// Log this class messages
        /// </summary>
        public ILog Logger => LogManager.GetLogger(typeof(ParkingPermitAvailabilityUnformattedTag));

        #region TagName
        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"permitA";
        #endregion

        /// <summary>
        /// The default value when an availability cannot be retrieved.
        /// </summary>
        public override string DefaultValue { get; } = "(20)";

        /// <summary>
        /// Initializes a new instance of the <see cref="ParkingPermitAvailabilityUnformattedTag"/> class.
        /// </summary>
        /// <param name="parkingZoneManager"></param>
        public ParkingPermitAvailabilityUnformattedTag(IParkingZoneManager parkingZoneManager)
        {
            m_parkingZoneManager = parkingZoneManager;
            // The separator comes from resources, so IsHandlerFor splits on it instead of the base
            // class colon.
            Separator = Resources.STE_PARSE_SEPARATOR;
        }

        #region GetAvailability
        /// <summary>
        /// Gets the availability from the Free Flow parking permit.
        /// </summary>
        /// <param name="entityGuid">Entity Guid to parse.</param>
        /// <param name="availability">Availability number</param>
        /// <returns></returns>
        public bool GetAvailability(Guid entityGuid, out int availability)
        {
            return ParkingPermitAvailabilityTagHelper.GetAvailability(m_parkingZoneManager, entityGuid, out availability);
        }
        #endregion

        #region GetCapacity
        /// <summary>
        /// Gets the capacity from the Free Flow parking permit.
        /// </summary>
        /// <param name="entityGuid">GUID of the parking zone</param>
        /// <param name="capacity">custom capacity number.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool GetCapacity(Guid entityGuid, out int capacity)
        {
            return ParkingPermitAvailabilityTagHelper.GetCapacity(m_parkingZoneManager, entityGuid, out capacity);
        }
        #endregion

        #region Parse
        /// <summary>
        /// Parses the tag string and returns the availability of the specified parking zone.
        /// </summary>
        /// <param name="tag">tag string containing the instrumented area(s) to query.</param>
        /// <param name="result">the resulting availability.</param>
        /// <returns>true if parsing was successful, false otherwise.</returns>
        public override bool Parse(string tag, out string result)
        {
            return AvailabilityTagHelper.ParseTag(this, tag, out result);
        }
        #endregion

        /// <summary>
        /// The custom tag separator.
        /// </summary>
        public string TagSeparator => Separator;

        /// <summary>
        /// False means the helper returns the bare number with no [jl] tags, so a wrapping tag can
        /// add its own.
        /// </summary>
        public bool IsJustified { get; } = false;
    }
}
