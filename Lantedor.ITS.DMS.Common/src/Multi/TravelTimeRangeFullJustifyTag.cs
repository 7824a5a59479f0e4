/*
 * Resolves a tag of the form ttrangefull:routeId[:description[:rangeMinutes]] into justified text
 * that shows the route's travel time as a band of minutes rather than an exact figure. Parse looks
 * up the route through the injected travel-times manager by its trimmed, lowercased ID and returns
 * false with an error log when the ID is missing or unknown, the score is below 30, or the status
 * is more than five minutes old. The converted minutes are divided by the band size, and the
 * quotient picks either a "less than" label or a lower-upper band.
 */
using Common.Logging;
using System;
using System.Linq;
using Lantedor.ITS.DMS.Common.Contracts;
using Lantedor.ITS.DMS.Common.Helpers;

namespace Lantedor.ITS.DMS.Common.Multi
{
    public class TravelTimeRangeFullJustifyTag : CustomTagJustified
    {
        #region Fields

        /// <summary>
        /// Band size used when the fourth piece is absent, not an integer, or not positive.
        /// </summary>
        public static readonly int DefaultRangeMins = 5;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(TravelTimeRangeFullJustifyTag));

        private readonly ITravelTimesManager m_travelTimesManager;

        #endregion Fields

        #region Properties

        protected override string DefaultDescription => @"Travel time";

        public override string TagName { get; } = "ttrangefull";

        #endregion Properties

        #region Public Constructors

        public TravelTimeRangeFullJustifyTag(ITravelTimesManager travelTimesManager)
        {
            m_travelTimesManager = travelTimesManager;
        }

        #endregion Public Constructors

        #region Public Methods

        public override bool Parse(string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new InvalidOperationException("tag must not be null or empty");
            }

            result = string.Empty;

            var rangeMins = DefaultRangeMins;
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
                description = parts[2];
            }

            // If there is a fourth part, it is the travel time range size
            if ((parts.Length > 3) && int.TryParse(parts[3], out var val) && val > 0)
            {
                rangeMins = val;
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
            // With an integer minute value this is integer division, which picks the band the
            // travel time falls into.
            var rangeQuotient = ttMins / rangeMins;
            if (rangeQuotient == 0)
            {
                // A quotient of zero means the time is under one band, so 3 minutes with a 5
                // minute band gives "<5".
                result = $"[jl2]{description}[jl4]<{rangeMins}";
            }
            else
            {
                // 17 minutes with a 5 minute band gives quotient 3 and the text "15-20"; exactly
                // 15 minutes also gives "15-20".
                result = $"[jl2]{description}[jl4]{rangeQuotient * rangeMins}-{(rangeQuotient + 1) * rangeMins}";
            }

            return true;
        }

        #endregion Public Methods
    }
}
