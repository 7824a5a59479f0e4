/*
 * Base for NMEA sentences that carry a position, holding the decoded fix values that the RMC and
 * GGA subclasses fill in.
 */
using System;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    public abstract class GpsDataSentence : NmeaSentence
    {
        public DateTime Timestamp { get; set; } = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The defaults 91 and 181 lie outside valid degree ranges and mark a position not yet set.
        /// </summary>
        public double Latitude { get; set; } = 91;
        public double Longitude { get; set; }= 181;

        protected GpsDataSentence(string data) : base(data)
        {
        }

        public double Altitude { get; set; }
        public double Speed { get; set; }
        public double Heading { get; set; }
        public bool HasFix { get; set; }
    }
}
