using Lantedor.ITS.Common.TravelTimeEngine;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;
using Common.Logging;
using System;

namespace Lantedor.ITS.DMS.Common.Multi
{
    /// <summary>
    /// Multi tag to support displaying the CurrentDelay in minutes only.
    /// </summary>
    public class CurrentDelayUnformattedTag : CustomTag
    {
        private readonly ITravelTimesManager m_travelTimesManager;

        /// <summary>
        /// Log this class messages
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(CurrentDelayUnformattedTag));

        /// <summary>
        /// Name of the tag to expect in the multi.
        /// </summary>
        public override string TagName => @"cdu";

        public CurrentDelayUnformattedTag(ITravelTimesManager travelTimesManager)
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
            // <cd:north-to-lane-4>
            var cdParams = tag.Split(':');
            // Only the route segment matters; any extra segments are ignored.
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

            var routeStatus = route.Status;

            // Same score and freshness rules as the bwt tags, but any delay, including 0, is
            // written as a bare number.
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

            // Minutes only, with no unit and no threshold.
            result = $"{delay}";

            return true;
        }
    }
}
