/*
 * Status extension for a route: direction, delay, score, trend, relative state and a state held as
 * text. RouteState and TravelTimeState share one backing string, so setting either one changes the
 * other. TravelTimeState maps the text case-insensitively and writes back the enum name.
 */
using System;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class RouteTravelTimeScore
    {
        public int Score { get; set; }
        public string Type { get; set; }
    }

    public class RouteStatusExt
    {
        public string RouteDirection { get; set; }
        public RouteDelay RouteDelay { get; set; }
        public RouteTravelTimeScore RouteTravelTimeScore { get; set; }

        /// <summary>
        /// Starts as UNKNOWN's name, which the TravelTimeState getter maps back to UNKNOWN.
        /// </summary>
        private string m_stateStr = TravelTimeState.UNKNOWN.ToString();
        public string RouteState
        {
            get { return m_stateStr; }
            set { m_stateStr = value; }
        }

        public TravelTimeState TravelTimeState
        {
            get
            {
                TravelTimeState state = TravelTimeState.UNKNOWN;
                // Lowercased before comparing, so Slow gives TIER_1; very_slow matches none of
                // these and gives UNKNOWN.
                string myState = m_stateStr.ToLowerInvariant();
                if (myState.Equals("tier_0") || myState.Equals("normal") || myState.Equals("tier0"))
                {
                    state = TravelTimeState.NORMAL;
                }
                else if (myState.Equals("tier_1") || myState.Equals("slow") || myState.Equals("tier1"))
                {
                    state = TravelTimeState.TIER_1;
                }
                else if (myState.Equals("tier_2") || myState.Equals("tier2") || myState.Equals("veryslow"))
                {
                    state = TravelTimeState.TIER_2;
                }
                return state;
            }
            set
            {
                // Stores the enum name, e.g. TIER_2 becomes TIER_2 and reads back as TIER_2.
                m_stateStr = value.ToString();
            }
        }

        public TravelTimeState RelativeTTState { get; set; } //String representing the HistoricTravelTimeVariance.  Indicates the relative state of RouteTravelTime in relation to the historical data set

        public string RouteTravelTimeTrend { get; set; } //strings representing the arrow to use to indicate route travel time trends
    }
}
