using Lantedor.ITS.Common.TravelTimeEngine;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;
using Common.Logging;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Multi tag to support display of key BWT information (without Justification Tags)
    /// </summary>
    public class BwtUnformattedTag : CustomTag
    {
        private readonly ITravelTimesManager m_travelTimesManager;

        /// <summary>
        /// Log this class messages
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(BwtUnformattedTag));

        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"bwt";

        public BwtUnformattedTag(ITravelTimesManager travelTimesManager)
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

            result = string.Empty;

            // Parse the route ID & other control parameters, if present
            // <bwt:north-to-lane-4>
            var bwtParams = tag.Split(':');
            // Extra segments after the route name are ignored.
            if (bwtParams.Length < 2)
            {
                Logger.Error("Unable to parse route ID from tag: " + tag);
                return false;
            }

            // Validate the specified route is valid. But take it easy
            var routeName = bwtParams[1];
            // Route names are looked up trimmed and in lower case, so " North-To-Lane-4 " matches.
            var route = m_travelTimesManager.GetRoute(routeName.Trim().ToLowerInvariant());

            if (route == null)
            {
                Logger.Error("Unable to find route for tag: " + tag);
                return false;
            }

            var routeStatus = route.Status;

            // Scores below 30 are treated as unreliable and nothing is shown.
            if (routeStatus.Any.RouteTravelTimeScore.Score < 30)
            {
                Logger.Error("Travel time score is currently too low for route: " + route.RouteName);
                return false;
            }

            // Data older than five minutes is rejected. Local time is compared, so LastUpdateTime
            // must use the same clock basis.
            var span = (DateTime.Now - routeStatus.LastUpdateTime.DateTime);
            if (span > TimeSpan.FromMinutes(5))
            {
                Logger.Error($"Cached travel time is not current for route: " + route.RouteName);
                return false;
            }

            // Travel time information is current (and successfully computed) for at least one of all configured travel time methods;

            var delay = ConversionHelper.ConvertSecondsToMinutes(routeStatus.Any.RouteDelay.Current);

            var delayMessage = "NO DELAY";
            // Delays under 10 minutes are shown as "NO DELAY"; 12 minutes shows "12 MINS".
            if (delay >= 10)
                delayMessage = $"{delay} MINS";

            result = $"{delayMessage}";

            return true;
        }
    }
}
