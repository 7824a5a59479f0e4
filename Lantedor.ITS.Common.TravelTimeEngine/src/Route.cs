using Lantedor.ITS.Common.TravelTimeEngine.Contracts;
using Lantedor.Sdk;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Lantedor.ITS.Common.TravelTimeEngine
{

    /// <summary>
    /// Represents a route: its inventory fields, a RouteExt (Any), a RouteStatus (Status), and
    /// N/A-backed text properties like Link's. It holds the Link objects given through SetLinks,
    /// and its bounds are the union of those links' bounds. State is parsed directly from the
    /// RouteState text. GetId hashes RouteId with MD5 and caches the result.
    /// </summary>
    public class Route : ITtEntityWithState
    {
        #region Private Members

        private static readonly global::Common.Logging.ILog Logger = global::Common.Logging.LogManager.GetLogger(typeof(Route));

        private Guid m_id = Guid.Empty;

        /// <summary>
        /// Starts empty. SetLinks stores the caller's list object itself, not a copy, so later
        /// changes to that list show up in Links and GetBounds.
        /// </summary>
        private List<Link> m_links = new List<Link>();

        #endregion

        #region Public Properties
        public OrganizationInformation OrganizationInformation { get; set; }
        public string NetworkId { get; set; }
        public string NetworkName { get; set; }
        public string RouteId { get; set; }
        public string RouteName { get; set; }
        public string RouteType { get; set; }
        public int RouteLength { get; set; }
        /// <summary>
        /// Link ids as delivered; this class does not use them to fill m_links, which only SetLinks
        /// changes.
        /// </summary>
        public LinkIdList RouteLinkIdList { get; set; }

        public string TravelTimeDesc
        {
            get
            {
                var tt = "N/A";
                if (Status != null)
                {
                    // Seconds to minutes: 45 gives 0.75 Minutes.
                    tt = (Status.TravelTime / 60.0F).ToString("0.## Minutes");
                }
                return tt;
            }
        }

        public string SpeedMphDesc
        {
            get
            {
                var tt = "N/A";
                if (Status != null)
                {
                    // Treats SpeedAverage as km/h: 50 gives 31.07.
                    tt = (Status.SpeedAverage * 0.6213712F).ToString("0.##");
                }
                return tt;
            }
        }

        public string SpeedKphDesc
        {
            get
            {
                var tt = "N/A";
                if (Status != null)
                {
                    tt = Status.SpeedAverage.ToString("0.##");
                }
                return tt;
            }
        }

        public string LastUpdateDesc
        {
            get
            {
                var tt = "N/A";
                if (Status != null)
                {
                    tt = Status.LastUpdateTime.DateTime.ToString();
                }
                return tt;
            }
        }

        /// <summary>
        /// Derived from RouteLength on each read.
        /// </summary>
        public float LengthMiles => GetLengthMiles();

        public void SetLinks(List<Link> links)
        {
            m_links = links;
        }

        public List<Link> Links => m_links;

        #endregion
        #region Public Methods

        /// <summary>
        /// RouteLength (meters) is multiplied by 0.000621371, e.g. 1000 gives 0.621371. Zero or negative
        /// lengths give 0.
        /// </summary>
        public float GetLengthMiles()
        {
            float miles = 0;

            if (RouteLength > 0)
            {
                miles = RouteLength * 0.000621371f;
            }

            return miles;
        }

        public RouteExt Any { get; set; }

        public RouteStatus Status { get; set; }

        public string GetShortName()
        {
            string shortName = "";

            if (Any != null)
            {
                shortName = Any.ShortName;
            }

            return shortName;
        }

        /// <summary>
        /// Same derivation as IdUtil.CreateGuid: the MD5 digest of RouteId's Encoding.Default bytes
        /// becomes the Guid. It is computed once and then cached.
        /// </summary>
        public Guid GetId()
        {
            if (m_id == Guid.Empty)
            {
                using (MD5 md5Hash = MD5.Create())
                {
                    var retVal = md5Hash.ComputeHash(Encoding.Default.GetBytes(RouteId));

                    m_id = new Guid(retVal);
                }
            }
            return m_id;
        }

        /// <summary>
        /// Same rule as Link.IsPrivate: identifiers private=false then private=true give false,
        /// because the first private entry ends the scan.
        /// </summary>
        public bool IsPrivate()
        {
            bool isPrivate = false;
            if (Any != null && Any.ExternalIdentifiers != null)
            {
                foreach (var extId in Any.ExternalIdentifiers.ExternalIdentifier)
                {
                    if (extId.Type.Equals("private", StringComparison.OrdinalIgnoreCase))
                    {
                        if (extId.Value.Equals("true", StringComparison.OrdinalIgnoreCase))
                        {
                            isPrivate = true;
                        }
                        break;
                    }
                }
            }
            return isPrivate;
        }

        /// <summary>
        /// Compares RouteState text, not RouteStatusExt.TravelTimeState: normal, slow and very_slow
        /// in any case map to NORMAL, TIER_1 and TIER_2. Tier names and veryslow, which the
        /// extension's property accepts, give UNKNOWN here, as does the default text.
        /// </summary>
        public TravelTimeState GetTravelTimeState()
        {
            var state = TravelTimeState.UNKNOWN;

            if (Status != null)
            {
                if (Status.Any == null)
                {
                    Logger.Error("Received a route status object that has a null any object: " + GetShortName());
                }
                else
                {
                    if (Status.Any.RouteState.ToLowerInvariant().Equals("normal"))
                    {
                        state = TravelTimeState.NORMAL;
                    }
                    else if (Status.Any.RouteState.ToLowerInvariant().Equals("slow"))
                    {
                        state = TravelTimeState.TIER_1;
                    }
                    else if (Status.Any.RouteState.ToLowerInvariant().Equals("very_slow"))
                    {
                        state = TravelTimeState.TIER_2;
                    }
                }
            }
            return state;
        }

        /// <summary>
        /// Returns RelativeTTState unchanged, or UNKNOWN when Status or its extension is missing.
        /// </summary>
        public TravelTimeState GetHistoricalVarianceState()
        {
            var state = TravelTimeState.UNKNOWN;

            if (Status != null)
            {
                if (Status.Any == null)
                {
                    Logger.Error("Received a route status object that has a null any object: " + GetShortName());
                }
                else
                {
                    state = Status.Any.RelativeTTState;
                }
            }
            return state;
        }

        public GeoBounds GetBounds()
        {

            // Each link's GetBounds reads its Any, so every link needs its extension. Links whose
            // bounds are null are skipped.
            var boundsList = m_links.Select(x => x.GetBounds()).Where(bounds => bounds != null).ToList();

            if (boundsList.Count == 0)
            {
                return null;
            }

            // Takes the largest Northwest latitude, smallest Northwest longitude, smallest
            // Southeast latitude and largest Southeast longitude. Boxes NW(40,-75)/SE(39,-74) and
            // NW(41,-76)/SE(40,-75) give NW(41,-76)/SE(39,-74).
            var minLat = boundsList.Max(bounds => bounds.Northwest.Latitude);
            var minLong = boundsList.Min(bounds => bounds.Northwest.Longitude);
            var maxLat = boundsList.Min(bounds => bounds.Southeast.Latitude);
            var maxLong = boundsList.Max(bounds => bounds.Southeast.Longitude);

            return new GeoBounds(new GeoCoordinate(minLat, minLong), new GeoCoordinate(maxLat, maxLong));

        }
        #endregion

    }
}
