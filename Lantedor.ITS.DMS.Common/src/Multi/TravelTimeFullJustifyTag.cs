/*
 * Resolves a tag of the form ttfull:routeId[:description] into justified MULTI text showing the
 * route's travel time in minutes. Parse splits on ':', looks up the route through the injected
 * travel-times manager by its trimmed, lowercased ID, and returns false with an error log when the
 * ID is missing or unknown, the travel time score is below 30, or the status is more than five
 * minutes old. The description goes on the left and the minutes on the right.
 */
using Common.Logging;
using System;
using System.Linq;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class TravelTimeFullJustifyTag : CustomTagJustified
    {
        #region Fields

        /// <summary>
        /// Entries from this class are logged under the UnformattedTravelTimeTag type name.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(typeof(UnformattedTravelTimeTag));

        private readonly ITravelTimesManager m_travelTimesManager;

        #endregion Fields

        #region Properties

        public override string TagName => @"ttfull";

        protected override string DefaultDescription => @"Travel time";

        #endregion Properties

        #region Public Constructors

        public TravelTimeFullJustifyTag(ITravelTimesManager travelTimesManager)
        {
            m_travelTimesManager = travelTimesManager;
        }

        #endregion Public Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                // A null or blank tag throws instead of returning false.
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
            var route = m_travelTimesManager.GetRoute(routeId.Trim().ToLowerInvariant());
            if (route == null)
            {
                Logger.Error($@"Unable to find route for tag: {tag}");
                return false;
            }

            // If there is a third part, it is the description
            if (parts.Length > 2)
            {
                // Only the third piece is used; any further pieces are dropped, and a description
                // containing ':' is cut at that colon.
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

            // The travel time is converted from seconds to minutes, so a description "Downtown"
            // with a 12 minute time gives "[jl2]Downtown[jl4]12".
            var ttMins = ConversionHelper.ConvertSecondsToMinutes(status.TravelTime);
            result = $@"[jl2]{description}[jl4]{ttMins}";

            return true;
        }

        #endregion Public Methods
    }
}
