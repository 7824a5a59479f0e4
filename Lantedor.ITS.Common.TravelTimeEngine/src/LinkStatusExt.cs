using System;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    /// <summary>
    /// Score and score type attached to a link status.
    /// </summary>
    public class LinkTravelTimeScore
    {
        public int Score { get; set; } ///Provides the score produced by the Travel Time Score Generator
        public string Type { get; set; }
    }

    /// <summary>
    /// Link status extension; parses the textual state into TravelTimeState.
    /// </summary>
    public class LinkStatusExt
    {
        //Extends to LINK
        public LinkTravelTimeScore LinkTravelTimeScore { get; set; } //Specifies the Travel Time TFC Generator Score and Score Type

        /// <summary>
        /// Defaults to "UNKNOWN", so TravelTimeState yields UNKNOWN until a state arrives.
        /// Assigning null makes the getter throw.
        /// </summary>
        private string m_stateStr = "UNKNOWN";
        public string LinkState
        {
            get { return m_stateStr; }
            set { m_stateStr = value; }
        }

        /// <summary>
        /// Case-insensitive match: "tier_0", "tier0" and "normal" map to NORMAL; "tier_1", "tier1"
        /// and "slow" to TIER_1; "tier_2", "tier2" and "veryslow" to TIER_2. Anything else maps to
        /// UNKNOWN.
        /// </summary>
        public TravelTimeState TravelTimeState
        {
            get
            {
                TravelTimeState state = TravelTimeState.UNKNOWN;
                string myState = m_stateStr.ToLowerInvariant();
                if (myState.Equals("tier_0") || myState.Equals("normal") || myState.Equals("tier0"))
                {
                    state = TravelTimeState.NORMAL;
                }
                else if (myState.Equals("tier_1") || myState.Equals("slow") || myState.Equals("tier1"))
                {
                    state = TravelTimeState.TIER_1;
                }
                else if (myState.Equals("tier_2") ||myState.Equals("tier2") || myState.Equals("veryslow"))
                {
                    state = TravelTimeState.TIER_2;
                }
                return state;
            }
            // Stores the enum name, e.g. TIER_1 becomes "TIER_1", which the getter parses back to
            // the same value.
            set
            {
                m_stateStr = value.ToString();
            }
        }

        public TravelTimeState RelativeTTState { get; set; }   // has extension points

        public string LinkTravelTimeTrend { get; set; } //Specifies the state of Link Travel Time in relation to historic Link Travel Times.

        public LinkDelay LinkDelay { get; set; } //Specifies the delay for the Link (in seconds)

        private bool m_geometryWarning;
        public bool LinkGeometryWarning
        {
            get
            {
                return m_geometryWarning;
            }
            set
            {
                m_geometryWarning = value;
            }
        }
    }
}
