/*
 * Represents one network link: its inventory fields, an optional LinkExt (Any) with identifiers
 * and parsed geometry, and an optional LinkStatus (Status). Start and end Node references are
 * attached after construction through SetStartNode and SetEndNode. The display properties turn
 * Status into text and fall back to N/A when there is none. Geometry, location and bounds are read
 * from Any. The state getters log and return UNKNOWN when Status lacks its extension. GetId
 * derives a Guid from LinkId through IdUtil and caches it.
 */
using System;
using Microsoft.SqlServer.Types;
using Lantedor.Sdk;
using Lantedor.ITS.Common.TravelTimeEngine.Contracts;

namespace Lantedor.ITS.Common.TravelTimeEngine

{
    /// <summary>
    /// A simple Link class.
    /// NOTE: we object-ify the string-fied inner class variables when possible.
    /// </summary>
    public class Link : ITtEntityWithState
    {
        #region Private Members
        /// <summary>
        /// The logger for this class.
        /// </summary>
        private static readonly global::Common.Logging.ILog Logger = global::Common.Logging.LogManager.GetLogger(typeof(Link));

        /// <summary>
        /// Assigned only by SetStartNode and SetEndNode, so both stay null until a caller attaches
        /// the Node objects.
        /// </summary>
        private Node m_startNode;
        private Node m_endNode;
        /// <summary>
        /// Guid.Empty means GetId has not computed the id yet.
        /// </summary>
        private Guid m_id = Guid.Empty;

        #endregion

        #region Public Properties

        public OrganizationInformation OrganizationInformation { get; set; }
        public string NetworkId { get; set; }
        public string NetworkName { get; set; }
        public string LinkId { get; set; }
        public string LinkName { get; set; }
        public string LinkType { get; set; }
        public string LinkBeginNodeId { get; set; }
        public string LinkEndNodeId { get; set; }
       
        /// <summary>
        /// When null, GetShortName gives an empty string and GetGeometry gives null; Wkt,
        /// GetLocation and GetBounds need it to be non-null.
        /// </summary>
        public LinkExt Any { get; set; }
        /// <summary>
        /// While null, every Desc property shows N/A and both state getters return UNKNOWN.
        /// </summary>
        public LinkStatus Status { get; set; }

        /// <summary>
        /// Stores the given node as is; it is not compared with LinkBeginNodeId here.
        /// </summary>
        public void SetStartNode(Node startNode)
        {
            m_startNode = startNode;
        }

        public Node StartNode => m_startNode;

        public void SetEndNode(Node endNode)
        {
            m_endNode = endNode;
        }

        public Node EndNode => m_endNode;

        /// <summary>
        /// Used in the state getters' log messages; empty when Any is null, otherwise Any.ShortName
        /// as stored, which may itself be null.
        /// </summary>
        public String GetShortName()
        {
            string shortName = "";

            if (Any != null)
            {
                shortName = Any.ShortName;
            }

            return shortName;

        }

        //in meters
        [System.ComponentModel.DefaultValue(0)]
        public int LinkLength { get; set; }

        /// <summary>
        /// Recomputed from LinkLength on every read.
        /// </summary>
        public float LengthMiles => GetLengthMiles();

        /// <summary>
        /// Same conversion factor as Route: 1000 gives 0.621371, and non-positive values give 0.
        /// </summary>
        public float GetLengthMiles()
        {
            float miles = 0;

            if (LinkLength > 0)
            {
                miles = LinkLength * 0.000621371f;
            }

            return miles;
        }
        
        public string TravelTimeDesc
        {
            get
            {
                var tt = "N/A";
                if (Status != null)
                {
                    // Seconds divided by 60 with up to two decimals, e.g. 90 gives 1.5 Minutes and
                    // 120 gives 2 Minutes.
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
                    // Treats SpeedAverage as km/h and scales it to mph: 100 gives 62.14.
                    tt =  (Status.SpeedAverage * 0.6213712F).ToString("0.##");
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
                    // SpeedAverage is an int, so the 0.## format shows it without decimals, e.g.
                    // 88.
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
                    // Shows the parsed TmddTime value in the current culture's default format.
                    tt = Status.LastUpdateTime.DateTime.ToString();
                }
                return tt;
            }
        }

        #endregion

        /// <summary>
        /// Hashes LinkId once and caches the result, so a later change to LinkId does not change
        /// the returned Guid.
        /// </summary>
        public Guid GetId()
        {
            if (m_id == Guid.Empty)
            {
                m_id = IdUtil.CreateGuid(LinkId);
            }
            return m_id;
        }

        /// <summary>
        /// Returns the SqlGeometry parsed by LinkExt, or null when Any is null or no WKT has been
        /// parsed yet.
        /// </summary>
        public SqlGeometry GetGeometry()
        {
            SqlGeometry geom = null;

            if (Any != null)
            {
                geom = Any.GetGeometry();
            }
            return geom;
        }
        /// <summary>
        /// Returns the WKT text last assigned on Any, which is kept even when parsing it failed.
        /// </summary>
        public string Wkt()
        {
            return Any.GeometryWkt;
        }

        /// <summary>
        /// Returns the envelope corner that LinkExt stored; it is null until a valid WKT has been
        /// set.
        /// </summary>
        public GeoCoordinate GetLocation()
        {
            return Any.GetLocation();
        }

        public GeoBounds GetBounds()
        {
            return Any.GetBounds();
        }

        /// <summary>
        /// The first identifier whose Type is private (any case) decides: a Value of true (any
        /// case) gives true, anything else gives false, and later entries are not read. With no
        /// Any, no identifiers or no such entry, the result is false.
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
        /// Returns false when Status is null; when Status has no extension it also logs an error
        /// and returns false.
        /// </summary>
        public bool HasGeometryWarning()
        {
            bool hasWarning = false;
            if (Status != null)
            {
                if(Status.Any == null)
                {
                    Logger.Error("Received a link status object that has a null any object: " + GetShortName());
                }
                else
                {
                    hasWarning = Status.Any.LinkGeometryWarning;
                }
            }
            return hasWarning;
        }
         
        /// <summary>
        /// Reads LinkStatusExt.TravelTimeState, which maps tier_0/normal/tier0 to NORMAL,
        /// tier_1/slow/tier1 to TIER_1 and tier_2/tier2/veryslow to TIER_2 case-insensitively; any
        /// other text gives UNKNOWN.
        /// </summary>
        public TravelTimeState GetTravelTimeState()
        {
            var state = TravelTimeState.UNKNOWN;

            if(Status != null)
            {
                if(Status.Any == null)
                {
                    Logger.Error("Received a link status object that has a null any object: " + GetShortName());
                }
                else
                {
                    state = Status.Any.TravelTimeState;
                }
            }
            return state;
        }

        /// <summary>
        /// Returns the extension's RelativeTTState as stored, with the same UNKNOWN and logging
        /// fallbacks as GetTravelTimeState.
        /// </summary>
        public TravelTimeState GetHistoricalVarianceState()
        {
            var state = TravelTimeState.UNKNOWN;

            if (Status != null)
            {
                if (Status.Any == null)
                {
                    Logger.Error("Received a link status object that has a null any object: " + GetShortName());
                }
                else
                {
                    state = Status.Any.RelativeTTState;
                }
            }
            return state;
        }


    }
}
