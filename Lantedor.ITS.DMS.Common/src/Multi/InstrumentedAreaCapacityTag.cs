using Lantedor.ITS.DMS.Common.Contracts;
using Common.Logging;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Multi tag to support the capacity of an instrumented area
    /// </summary>
    public class InstrumentedAreaCapacityTag : CustomTag
    {
        private readonly IInstrumentedAreaManager m_instrumentedAreaManager;

        /// <summary>
        /// Log this class messages
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(InstrumentedAreaCapacityTag));

        #region TagName
        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"iacap";
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="InstrumentedAreaCapacityTag"/> class.
        /// </summary>
        /// <param name="instrumentedAreaManager"></param>
        public InstrumentedAreaCapacityTag(IInstrumentedAreaManager instrumentedAreaManager)
        {
            m_instrumentedAreaManager = instrumentedAreaManager;
        }

        #region Parse
        /// <summary>
        /// Parse the instrumented area tag string.
        /// </summary>
        /// <param name="tag">The tag to parse.</param>
        /// <param name="result">The capacity value.</param>
        /// <returns>true if parsing was successful, false otherwise.</returns>
        public override bool Parse(string tag, out string result)
        {
            #region Argument validation
            if (string.IsNullOrWhiteSpace(tag))
                throw new InvalidOperationException("tag must not be null or empty");
            #endregion

            result = string.Empty;

            // Parse the instrumented area ID
            // <iacap:10000e55-21e1-5c98-90dd-1a51aaf7e699>
            var iacapParams = tag.Split(':');
            // The tag must be "iacap:<guid>"; a missing id or an extra segment fails and is
            // logged.
            if (iacapParams.Length != 2)
            {
                Logger.Error("Unable to parse instrumented area ID from tag: " + tag);
                return false;
            }

            var parsedId = Guid.TryParse(iacapParams[1], out var entityId);
            if (!parsedId)
            {
                Logger.Error("Invalid instrumented area ID: " + iacapParams[1]);
                return false;
            }

            var instrumentedArea = m_instrumentedAreaManager.GetInstrumentedArea(entityId);
            if (instrumentedArea == null)
            {
                Logger.Error($"Unrecognized instrumented area ID: {entityId}");
                return false;
            }

            // Only the configured capacity is shown here, not the free space.
            result = $"{instrumentedArea.Status.Capacity}";
            return true;
        }
        #endregion
    }
}
