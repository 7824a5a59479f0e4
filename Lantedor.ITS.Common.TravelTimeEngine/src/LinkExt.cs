/*
 * Extension data for a link: external identifiers, a short name and a geometry given as WKT text.
 * Assigning GeometryWkt parses the text to a SqlGeometry. When that geometry is valid, the setter
 * also derives a location and bounds from its envelope. The three getters only return these cached
 * values. Parse errors and null or invalid geometry are logged, not thrown.
 */
using System;
using System.Linq;
using Lantedor.Sdk;
using Geom = Microsoft.SqlServer.Types.SqlGeometry;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class LinkExt
    {
        #region Private Members
        private static readonly global::Common.Logging.ILog Logger = global::Common.Logging.LogManager.GetLogger(typeof(LinkExt));
        /// <summary>
        /// Raw WKT text; it is updated before parsing, so it holds the new text even when parsing
        /// fails.
        /// </summary>
        private string m_geometryWkt;
        /// <summary>
        /// Together with m_location, set only for a valid geometry; an invalid or failed assignment
        /// leaves the values from an earlier valid WKT in place.
        /// </summary>
        private GeoBounds m_bounds;
        private GeoCoordinate m_location;
        /// <summary>
        /// Replaced by every non-null WKT that parses, even an invalid one, so it can refer to a
        /// different shape than m_bounds and m_location.
        /// </summary>
        private Geom m_geom;
        #endregion

        #region Public Properties

        public ExternalIdentifiers ExternalIdentifiers { get; set; }

        public string ShortName { get; set; }

        public GeoCoordinate GetLocation()
        {
            return m_location;
        }

        public GeoBounds GetBounds()
        {
            return m_bounds;
        }

        public Geom GetGeometry()
        {
            return m_geom;
        }

        /// <summary>
        /// A Well-known text format of the geometry, from which
        /// we construct m_geom (a SqlGeometry)
        /// </summary>
        public string GeometryWkt
        {
            get
            {
                return m_geometryWkt;
            }
            set
            {
                try
                {
                    // A null assignment only logs a warning; the previous text, geometry and
                    // bounds all remain.
                    if(value != null)
                    {
                        m_geometryWkt = value;
                        // If Parse throws, the catch below logs the exception and m_geom keeps its
                        // previous value.
                        m_geom = Geom.Parse(m_geometryWkt);

                        //assume a valid geometry
                        if (m_geom != null && m_geom.STIsValid())
                        {
                            // STEnvelope gives the bounding rectangle, and its first and third
                            // points are taken as opposite corners.
                            var envelope = m_geom.STEnvelope(); //envelope of all points
                            var lowerLeft = envelope.STPointN(1); //lower left
                            var lastPoint = envelope.STPointN(3); //upper right

                            //store center and bounds
                            m_location = new GeoCoordinate((double)lowerLeft.STY, (double)lowerLeft.STX);
                            // Y becomes latitude and X becomes longitude; the stored location is
                            // the envelope's first corner, which is also the first corner of the
                            // bounds.
                            m_bounds = new GeoBounds(m_location,
                                                        new GeoCoordinate((double)lastPoint.STY, (double)lastPoint.STX));
                        }
                        else
                        {
                            // ShortName appears in these warnings only if it was assigned before
                            // GeometryWkt.
                            if (m_geom == null)
                            {
                                Logger.Warn("Null geometry found for link: " + ShortName);
                            }
                            else
                            {
                                Logger.Warn("Invalid geometry found for link: " + ShortName);
                            }
                        }
                    }
                    else
                    {
                        Logger.Warn("Null geometry found for link: " + ShortName);
                    }
                }
                catch (Exception e)
                {
                    Logger.Error("Error parsing geometry from WKT: " + e.ToString(), e);
                }
            }

        }
        #endregion
    }
}
