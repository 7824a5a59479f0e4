using System;
using System.Globalization;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    /// <summary>
    /// Parses an RMC sentence. Only status "V" marks no fix. Any other status is treated as valid.
    /// </summary>
    public class RmcSentence : GpsDataSentence
    {
        /**
         * Example RMC packet
         *
         * $GPRMC,161146.000,A,3723.2476,N,12158.3418,W,0.92,26.09,180419,,,A*62
         *
         * Packet structure
         * $GPRMC,hhmmss.ss,A,LLLL.LL,a,yyyyy.yy,a,x.x,x.x,ddmmyy,x.x,a*hh
         * $ - Sentence Starter
         * GP - Constellation (GNSS, GPS, GLONASS, Galileo, Baidou, IRNSS)
         * RMC - Recommended Minimum Navigation Information
         * hhmmss.sss - GMT Timestamp
         * A - Valid (A) or Invalid (V)
         * LLLL.LL - Latitude (XXXXXXX.XXXXX where X is a digit)
         * a - Direction (N/S)
         * yyyyy.yy - Longitude (XXXXXXX.XXXXX where X is a digit)
         * a - Direction (E/W)
         * x.x - Speed (Knots) (XXXXXXX.XX where X is a digit)
         * x.x - Heading (Degrees) (XXXXXXX.XX where X is a digit)
         * ddmmyy - Day, month, year timestamp
         * x.x - Magnetic variation
         * a - ?
         * hh - Checksum 
         */
        public RmcSentence(string data) : base(data)
        {
            if (string.Compare(SentenceType, "RMC", StringComparison.InvariantCultureIgnoreCase) != 0)
                throw new InvalidNmeaSentenceException("Sentence is not an RMC sentence");

            var tokens = data.Split(',');
            // The example splits into 13 tokens. At least 12 are required because tokens up to
            // index 9 are read.
            if (tokens.Length < 12)
                throw new InvalidNmeaSentenceException(string.Format("Invalid number of tokens ({0}) for an RMC sentence.", tokens.Length));

            // Invalid data (bad location, speed, heading, etc.)
            if (tokens[2] == "V")
            {
                HasFix = false;
                Latitude = 91;
                Longitude = 361;
                Speed = 0;
                Heading = 0;
                Timestamp = DateTime.UtcNow;
                return;
            }

            // Location data
            HasFix = true;
            Latitude = LatitudeDecimalDegree(tokens[3], tokens[4] == "S");
            Longitude = LongitudeDecimalDegree(tokens[5], tokens[6] == "W");
            // Speed arrives in knots and is stored in km/h. An empty field gives 0.
            Speed = tokens[7].Length == 0 ? 0 : KnotsToKph(Convert.ToDouble(tokens[7], CultureInfo.InvariantCulture));
            Heading = tokens[8].Length == 0 ? 0 : Convert.ToDouble(tokens[8], CultureInfo.InvariantCulture);
            // Throws InvalidNmeaSentenceException when the date's year is not the current one, so
            // the whole sentence is dropped.
            Timestamp = DateAndTimeToDateTime(tokens[9], tokens[1]);
        }
    }
}
