/*
 * Resolves a tag of the form cdfull:routeId[:description] into justified MULTI text that shows the
 * route's current delay in minutes. Parse splits on ':', looks up the route through the injected
 * travel-times manager, and returns false with an error log when the route ID is missing or
 * unknown, the travel time score is below 30, or the route status is more than five minutes old.
 * On success the description goes on the left and the delay on the right of the line.
 */
using Common.Logging;
using System;
using System.Linq;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class CurrentDelayFullJustifyTag : CustomTagJustified
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(CurrentDelayFullJustifyTag));

        private readonly ITravelTimesManager m_travelTimesManager;

        #endregion Fields

        #region Properties

        public override string TagName => @"cdfull";

        protected override string DefaultDescription => @"Delay";

        #endregion Properties

        #region Public Constructors

        public CurrentDelayFullJustifyTag(ITravelTimesManager travelTimesManager)
        {
            m_travelTimesManager = travelTimesManager;
        }

        #endregion Public Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                // A null or blank tag is a caller error and throws rather than returning false
                // like the other failures.
                throw new InvalidOperationException("tag must not be null or empty");
            }

            result = string.Empty;
            var description = "";

            var parts = tag.Split(':');

            // Route ID is required
            if (parts.Length < 2)
            {
                Logger.Error($@"Unable to parse route ID from tag: {tag}");
                return false;
            }

            // Find route that this message is for
            var routeId = parts[1];
            // The ID is trimmed and lowercased before lookup, so " Route1 " and "route1" ask the
            // manager for the same key.
            var route = m_travelTimesManager.GetRoute(routeId.Trim().ToLowerInvariant());
            if (route == null)
            {
                Logger.Error($@"Unable to find route for tag: {tag}");
                return false;
            }

            // If there is a third part, it is the description
            if (parts.Length > 2)
            {
                // Only the third piece is used, so "cdfull:r1:Delay:x" gives "Delay" and a
                // description containing ':' is cut at that colon; with no third piece the
                // description stays empty.
                description = parts[2];
            }

            var status = route.Status;

            // Ignore if travel time not scored
            if (status.Any.RouteTravelTimeScore.Score < 30)
            {
                Logger.Error($@"Travel time score is currently too low for route: {route.RouteName}");
                return false;
            }

            // Ignore if travel time not current
            if (DateTime.Now - status.LastUpdateTime.DateTime > TimeSpan.FromMinutes(5))
            {
                Logger.Error($@"Cached travel time is not current for route: {route.RouteName}");
                return false;
            }

            var delayInMinutes = ConversionHelper.ConvertSecondsToMinutes(status.Any.RouteDelay.Current);
            // [jl2] left-justifies and [jl4] right-justifies what follows, so description "Delay"
            // and a delay of 7 minutes give "[jl2]Delay[jl4]7".
            result = $@"[jl2]{description}[jl4]{delayInMinutes}";

            return true;
        }

        #endregion Public Methods
    }
}
