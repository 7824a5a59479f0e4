/*
 * Resolves a tag of the form tt1:routeId into the route's travel time as a bare number of minutes,
 * with no justification or description. Parse looks up the route through the injected travel-times
 * manager by its trimmed, lowercased ID and returns false with an error log when the ID is missing
 * or unknown, the travel time score is below 30, or the status is more than five minutes old.
 * Pieces after the route ID are ignored.
 */
using Common.Logging;
using System;
using System.Linq;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class UnformattedTravelTimeTag : CustomTag
    {
        #region Fields

        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnformattedTravelTimeTag));

        private readonly ITravelTimesManager m_travelTimesManager;

        #endregion Fields

        #region Properties

        public override string TagName { get; } = @"tt1";

        #endregion Properties

        #region Constructors

        public UnformattedTravelTimeTag(ITravelTimesManager travelTimesManager)
        {
            m_travelTimesManager = travelTimesManager;
        }

        #endregion Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                // A null or blank tag throws instead of returning false.
                throw new InvalidOperationException("tag must not be null or empty");
            }

            result = string.Empty;

            var parts = tag.Split(':');

            // Route ID is required
            if (parts.Length < 2)
            {
                Logger.Error($@"Unable to parse route ID from tag: {tag}");
                return false;
            }

            // Find route that this message is for
            var routeId = parts[1];
            // The ID is trimmed and lowercased before lookup, so " R1 " and "r1" name the same
            // route.
            var route = m_travelTimesManager.GetRoute(routeId.Trim().ToLowerInvariant());
            if (route == null)
            {
                Logger.Error($@"Unable to find route for tag: {tag}");
                return false;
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

            var ttMins = ConversionHelper.ConvertSecondsToMinutes(status.TravelTime);
            // The result is only the minute count, for example "12".
            result = $@"{ttMins}";

            return true;
        }

        #endregion Public Methods
    }
}
