using System;
using System.Globalization;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    /// <summary>
    /// Parses a GGA position sentence. A fix is counted only when the quality code is non-zero and
    /// enough satellites are used.
    /// </summary>
    public class GgaSentence : GpsDataSentence
    {
        public int NumSatellites { get; set; }

        public int FixType { get; set; }

        /**
         * Example GGA packet
         $GPGGA,161229.487,3723.2475,N,12158.3416,W,1,07,1.0,9.0,M,,,,0000*18
         *
         * Packet Structure
         * $GPGGA,hhmmss.sss,LAT,DIR,LON,DIR,CODE,#SV,HDOP,AU,AU,,,,#*CC
         * $ - Sentence Starter
         * GP - Constellation (GNSS, GPS, GLONASS, Galileo, Baidou, IRNSS)
         * GGA - Global Positioning System Data
         * hhmmss.sss - GMT Timestamp
         * LAT - Latitude
         * DIR - Direction (N/S)
         * LON - Longitude
         * DIR - Direction (E/W)
         * CODE - fix quality (0 means no fix)
         * #SV - Number of Satellites used
         * HDOP - Horizontal Dilution of Precision
         * AU - MSL Altitude (Antenna)
         * AU - Units of Antenna
         * # - Age of differential GPS data
         * CC - Checksum
         */
        public GgaSentence(string data, int minSats) : base(data)
        {
            if (string.Compare(SentenceType, "GGA", StringComparison.InvariantCultureIgnoreCase) != 0)
                throw new InvalidNmeaSentenceException("Sentence is not a GGA sentence");

            // Splitting the example gives 15 tokens. The minimum of 14 tolerates a missing
            // checksum field, and indices up to 9 are read below.
            var tokens = data.Split(',');
            if (tokens.Length < 14)
                throw new InvalidNmeaSentenceException(string.Format("Invalid number of tokens ({0}) for a GGA sentence.", tokens.Length));

            // Empty fields count as 0, which reads as "no fix". Non-numeric text is rejected
            // as an invalid GGA sentence.
            int fixType = 0, numSats = 0;
            if ((!string.IsNullOrWhiteSpace(tokens[6]) && !int.TryParse(tokens[6], out fixType)) ||
                (!string.IsNullOrWhiteSpace(tokens[7]) && !int.TryParse(tokens[7], out numSats)))
                throw new InvalidNmeaSentenceException("Invalid fix quality or satellite count in GGA sentence.");
            FixType = fixType;
            NumSatellites = numSats;

            if (FixType == 0 || NumSatellites < minSats)
            {
                HasFix = false;
                // 91 and 361 lie outside valid ranges, so consumers can tell this is not a real
                // position. HasFix is the flag to check.
                Latitude = 91;
                Longitude = 361;
                Speed = 0;
                Heading = 0;
                Timestamp = DateTime.UtcNow;
                return;
            }

            HasFix = true;
            // Example: "3723.2475","N" gives 37 + 23.2475/60 = 37.38746.
            Latitude = LatitudeDecimalDegree(tokens[2], tokens[3] == "S");
            Longitude = LongitudeDecimalDegree(tokens[4], tokens[5] == "W");
            Altitude = string.IsNullOrWhiteSpace(tokens[9]) ? 0 : double.Parse(tokens[9], CultureInfo.InvariantCulture);

            var now = DateTime.UtcNow;
            // Only a plain "hhmmss" token is used. A token with fractional seconds such as
            // "161229.487" has length 10 and falls back to the current time.
            if (tokens[1].Length == 6)
            {
                var hour = int.Parse(tokens[1].Substring(0, 2));
                var minute = int.Parse(tokens[1].Substring(2, 2));
                var second = int.Parse(tokens[1].Substring(4, 2));
                // GGA carries no date, so today's UTC date is used. A fix taken just before
                // midnight and read just after gets the wrong day.
                Timestamp = new DateTime(now.Year, now.Month, now.Day, hour, minute, second, DateTimeKind.Utc);
            }
            else
            {
                Timestamp = now;
            }
        }
    }
}
