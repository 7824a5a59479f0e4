using Lantedor.ITS.DMS.Common.Contracts;
using Common.Logging;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Multi tag to support the current occupancy of an instrumented area
    /// </summary>
    public class InstrumentedAreaOccupancyTag : CustomTag
    {
        private readonly IInstrumentedAreaManager m_instrumentedAreaManager;

        /// <summary>
        /// Log this class messages
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(InstrumentedAreaOccupancyTag));

        #region TagName
        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"iaocc";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentedAreaOccupancyTag"/> class.
        /// </summary>
        /// <param name="instrumentedAreaManager"></param>
        public InstrumentedAreaOccupancyTag(IInstrumentedAreaManager instrumentedAreaManager)
        {
            m_instrumentedAreaManager = instrumentedAreaManager;
        }

        #region Parse
        /// <summary>
        /// Parse the instrumented area tag string.
        /// </summary>
        /// <param name="tag">The tag to parse.</param>
        /// <param name="result">The current occupancy value.</param>
        /// <returns>true if parsing was successful, false otherwise.</returns>
        public override bool Parse(string tag, out string result)
        {
            #region Argument validation
            // A blank tag is a caller error and throws rather than returning false.
            if (string.IsNullOrWhiteSpace(tag))
                throw new InvalidOperationException("tag must not be null or empty");
            #endregion

            result = string.Empty;

            // Parse the instrumented area ID
            // <iaocc:10000e55-21e1-5c98-90dd-1a51aaf7e699>
            var iaoccupParams = tag.Split(':');
            // Exactly one colon is expected, for example "iaocc:<guid>". A Guid in the braced form
            // still splits into two parts and parses.
            if (iaoccupParams.Length != 2)
            {
                Logger.Error("Unable to parse instrumented area ID from tag: " + tag);
                return false;
            }

            var parsedId = Guid.TryParse(iaoccupParams[1], out var entityId);
            if (!parsedId)
            {
                Logger.Error("Invalid instrumented area ID: " + iaoccupParams[1]);
                return false;
            }

            var instrumentedArea = m_instrumentedAreaManager.GetInstrumentedArea(entityId);
            if (instrumentedArea == null)
            {
                Logger.Error($"Unrecognized instrumented area ID: {entityId}");
                return false;
            }

            // The raw count is written with no bounds check against capacity.
            result = $"{instrumentedArea.Status.CurrentCount}";
            return true;
        }
        #endregion
    }
}
