using Lantedor.ITS.DMS.Common.Contracts;
using Common.Logging;
using Lantedor.ITS.DMS.Common.Multi.Util;
using System;
using Lantedor.ITS.DMS.Common.Properties;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Multi tag to return the available capacity of one or more instrumented areas.
    /// </summary>
    public class InstrumentedAreaAvailabilityTag : CustomTag, IAvailabilityTag
    {
        private readonly IInstrumentedAreaManager m_instrumentedAreaManager;

        #region Parse
        /// <summary>
        /// Parses the tag string and returns the availability of the specified instrumented areas.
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
        /// Initializes a new instance of the <see cref="InstrumentedAreaAvailabilityTag"/> class.
        /// </summary>
        /// <param name="instrumentedAreaManager"></param>
        public InstrumentedAreaAvailabilityTag(IInstrumentedAreaManager instrumentedAreaManager)
        {
            m_instrumentedAreaManager = instrumentedAreaManager;
            Separator = Resources.STE_PARSE_SEPARATOR;
        }

        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"iaavail";

        #region Logger
        /// <summary>
        /// Log this class messages
        /// </summary>
        public ILog Logger => LogManager.GetLogger(typeof(InstrumentedAreaAvailabilityTag));
        #endregion

        #region GetAvailability
        /// <summary>
        /// Gets the availability from the instrumented area.
        /// </summary>
        /// <param name="entityGuid">Entity Guid to parse.</param>
        /// <param name="availability">Availability number</param>
        /// <returns></returns>
        public bool GetAvailability(Guid entityGuid, out int availability)
        {
            // Availability is capacity minus the current count, so 50 spaces with 53 counted gives
            // -3; the result is not clamped.
            var instrumentedArea = m_instrumentedAreaManager.GetInstrumentedArea(entityGuid);
            if (instrumentedArea == null)
            {
                Logger.Error($"Unrecognized instrumented area ID: {entityGuid}");
                // Callers must check the return value, since -1 is only a marker for an unknown
                // area.
                availability = -1;
                return false;
            }

            availability = instrumentedArea.Status.Capacity - instrumentedArea.Status.CurrentCount;
            return true;
        }
        #endregion

        #region GetCapacity
        /// <summary>
        /// Gets the capacity from the instrumented area.
        /// </summary>
        /// <param name="entityGuid">GUID of the instrumented area</param>
        /// <param name="capacity">custom capacity number.</param>
        /// <returns>True if successful, false otherwise.</returns>
        public bool GetCapacity(Guid entityGuid, out int capacity)
        {
            var instrumentedArea = m_instrumentedAreaManager.GetInstrumentedArea(entityGuid);
            if (instrumentedArea == null)
            {
                Logger.Error($"Unrecognized instrumented area ID: {entityGuid}");
                capacity = -1;
                return false;
            }

            capacity = instrumentedArea.Status.Capacity;
            return true;
        }
        #endregion

        /// <summary>
        /// The custom tag separator.
        /// </summary>
        public string TagSeparator => Separator;

        /// <summary>
        /// False tells the shared helper that this tag adds no justification tags of its own.
        /// </summary>
        public bool IsJustified { get; } = false;
    }
}
