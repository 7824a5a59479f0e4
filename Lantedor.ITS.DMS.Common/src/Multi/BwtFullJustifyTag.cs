using Lantedor.ITS.Common.TravelTimeEngine;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;
using Common.Logging;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Multi tag to support display of key BWT information (including Justification tags)
    /// </summary>
    public class BwtFullJustifyTag : CustomTagJustified
    {
        private readonly ITravelTimesManager m_travelTimesManager;

        /// <summary>
        /// Log this class messages
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BwtFullJustifyTag));

        /// <summary>
        /// The default description to use when reconstructing this tag.
        /// </summary>
        protected override string DefaultDescription => @"Wait time";

        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"bwtfull";

        public BwtFullJustifyTag(ITravelTimesManager travelTimesManager)
        {
            m_travelTimesManager = travelTimesManager;
        }

        /// <summary>
        /// Parse the waypoint tag string.
        /// </summary>
        /// <param name="tag">The tag to parse.</param>
        /// <param name="result">The travel time information.</param>
        /// <returns>true if parsing was successful, false otherwise.</returns>
        public override bool Parse(string tag, out string result)
        {
            #region Argument validation
            if (string.IsNullOrWhiteSpace(tag))
                throw new InvalidOperationException("tag must not be null or empty");
            #endregion

            // Without a third segment the title is empty, giving "[jl2][jl4]" followed by the
            // delay.
            result = string.Empty;
            var description = "";

            // Parse the route ID & other control parameters, if present
            // <bwtfull:north-to-lane-4:Wait Time>
            var cdParams = tag.Split(':');
            if (cdParams.Length < 2)
            {
                Logger.Error("Unable to parse route ID from tag: " + tag);
                return false;
            }

            // Validate the specified route is valid. But take it easy
            var routeName = cdParams[1];
            var route = m_travelTimesManager.GetRoute(routeName.Trim().ToLowerInvariant());

            if (route == null)
            {
                Logger.Error("Unable to find route for tag: " + tag);
                return false;
            }

            // Grab the optional characters to use as the title text.
            if (cdParams.Length > 2)
                description = cdParams[2];

            var routeStatus = route.Status;

            if (routeStatus.Any.RouteTravelTimeScore.Score < 30)
            {
                Logger.Error("Travel time score is currently too low for route: " + route.RouteName);
                return false;
            }

            var span = (DateTime.Now - routeStatus.LastUpdateTime.DateTime);
            if (span > TimeSpan.FromMinutes(5))
            {
                Logger.Error($"Cached travel time is not current for route: " + route.RouteName);
                return false;
            }

            // Travel time information is current (and successfully computed) for at least one of all configured travel time methods;

            var delay = ConversionHelper.ConvertSecondsToMinutes(routeStatus.Any.RouteDelay.Current);

            var delayMessage = "NO DELAY";
            if (delay >= 10)
                delayMessage = $"{delay} MINS";

            // The description goes left-aligned and the delay right-aligned on the same line.
            result = $"[jl2]{description}[jl4]{delayMessage}";

            return true;
        }
    }
}
