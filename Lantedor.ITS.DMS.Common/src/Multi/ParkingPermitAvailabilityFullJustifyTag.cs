using Common.Logging;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;
using Lantedor.ITS.DMS.Common.Multi.Util;
using Lantedor.ITS.DMS.Common.Properties;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Availability tag that will return the parking spot availability from the Free Flow parking permit
    /// plugin role.
    /// </summary>
    public class ParkingPermitAvailabilityFullJustifyTag : CustomTagJustified, IAvailabilityTag
    {
        private readonly IParkingZoneManager m_parkingZoneManager;

        #region TagName
        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"permitfull";
        #endregion

        /// <summary>
        /// The default description to use when reconstructing this tag.
        /// </summary>
        protected override string DefaultDescription => @"Availability";

        /// <summary>
        /// The default value when an availability cannot be retrieved.
        /// </summary>
        public override string DefaultValue { get; } = "(20)";

        /// <summary>
        /// Initializes a new instance of the <see cref="ParkingPermitAvailabilityFullJustifyTag"/> class.
        /// </summary>
        /// <param name="parkingZoneManager"></param>
        public ParkingPermitAvailabilityFullJustifyTag(IParkingZoneManager parkingZoneManager)
        {
            m_parkingZoneManager = parkingZoneManager;
            Separator = Resources.STE_PARSE_SEPARATOR;
        }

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
        /// <param name="entityGuid">GUID of the instrumented area</param>
        /// <param name="capacity">custom capacity number.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool GetCapacity(Guid entityGuid, out int capacity)
        {
            return ParkingPermitAvailabilityTagHelper.GetCapacity(m_parkingZoneManager, entityGuid, out capacity);
        }
        #endregion

        /// <summary>
        /// The custom tag separator.
        /// </summary>
        public string TagSeparator => Separator;

        #region Logger
        /// <summary>
        /// Log this class messages
        /// </summary>
        public ILog Logger => LogManager.GetLogger(typeof(ParkingPermitAvailabilityFullJustifyTag));
        #endregion

        /// <summary>
        /// True asks the helper to add justification around the value.
        /// </summary>
        public bool IsJustified { get; } = true;
    }
}
