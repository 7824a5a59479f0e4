/*
 * Base validation and shared conversions for NMEA sentences. The constructor checks the length,
 * the leading '$' and where the checksum marker sits, then splits off the constellation and
 * sentence type and keeps the raw text, which subclasses split into tokens themselves. The
 * protected static helpers turn ddmmyy and hhmmss fields into a UTC DateTime, degree-minute
 * coordinates into signed decimal degrees, and knots into km/h.
 */
using System;
using System.Globalization;

namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    public abstract class NmeaSentence
    {
        /// <summary>
        /// The '*' must be at index 6 or later and also at Length - 3, so nine characters is the
        /// shortest text that can pass, as in "$GPRMC*00".
        /// </summary>
        private static int MinimumMessageLength = 9;

        /// <summary>
        /// NmeaSentence performs some basic parsing for the first few characters to determine if it is a NMEA message
        /// </summary>
        public NmeaSentence(string data)
        {
            // Check that data meets the minimum NMEA sentence length
            if (string.IsNullOrWhiteSpace(data) || data.Length < MinimumMessageLength)
                throw new InvalidNmeaSentenceException(string.Format("Message is not at least {0} characters long.", MinimumMessageLength));

            // Get constellation
            if (!data.StartsWith("$"))
                throw new InvalidNmeaSentenceException("Sentence must begin with '$'.");
            // Characters 1-2 are the constellation, such as GP in $GPRMC, and characters 3-5 are
            // the sentence type, such as RMC. The length check guarantees that both substrings
            // exist.
            Constellation = data.Substring(1, 2);

            // Get sentence type
            SentenceType = data.Substring(3, 3);

            // Do checksum check
            if (data.IndexOf("*", 6, StringComparison.InvariantCulture) != data.Length - 3)
                throw new InvalidNmeaSentenceException("Checksum not present at end of sentence.");

            // Data keeps the full text including the checksum, so a subclass that splits it on ','
            // finds the checksum attached to the last token.
            Data = data;
        }

        public string Constellation { get; }

        public string SentenceType { get; }

        public string Data { get; }

        protected static DateTime DateAndTimeToDateTime(string date, string time)
        {
            if (string.IsNullOrWhiteSpace(date) || date.Length < 6)
                throw new InvalidNmeaSentenceException("Date is not valid.");
            if (string.IsNullOrWhiteSpace(time) || time.Length < 6)
                throw new InvalidNmeaSentenceException("Time is not valid.");

            // Day, month, year
            var day = int.Parse(date.Substring(0, 2));
            // The date is ddmmyy: the day comes from characters 0-1, the month from 2-3 and the
            // two-digit year from 4-5.
            var month = int.Parse(date.Substring(2, 2));
            var year = int.Parse(date.Substring(4, 2));

            var now = DateTime.UtcNow;
            // The two-digit year must equal the last two digits of the current UTC year and is
            // then expanded to the full year. Any other year throws, so a sentence stamped in the
            // previous year is rejected once the year turns.
            if (int.Parse(now.ToString("yy")) == year)
            {
                year = now.Year;
            }
            else  // Don't allow for invalid years, especially ones from the past...
            {
                throw new InvalidNmeaSentenceException("Year does not match the current year.");
            }

            // Hour, minute, second
            var hour = int.Parse(time.Substring(0, 2));
            // Only the first six characters of the time are read, so fractional seconds are
            // dropped: 161146.000 gives 16:11:46.
            var minute = int.Parse(time.Substring(2, 2));
            var second = int.Parse(time.Substring(4, 2));

            // Assume the date and time are always UTC
            return new DateTime(year, month, day, hour, minute, second, DateTimeKind.Utc);
        }

        /// <summary>
        /// The integer division by 100 keeps the degrees and the remainder is minutes, so 3723.2475
        /// gives 37 + 23.2475/60, about 37.3875. The cast truncates toward zero, so a negated input
        /// such as -12158.3416 gives -121 degrees and -58.3416 minutes, about -122.9724.
        /// </summary>
        protected static double DegreeMinuteToDecimalDegree(double coordinate)
        {
            var degree = (int)(coordinate / 100);
            var minuteSeconds = coordinate - (degree * 100);

            return degree + (minuteSeconds / 60.0);
        }

        protected static double KnotsToKph(double knots)
        {
            // One knot is 1.852 km/h, so 10 knots becomes 18.52.
            return knots * 1.852;
        }

        protected static double LatitudeDecimalDegree(string latitude, bool isSouth)
        {
            // An empty field reads as 0 rather than throwing. The sign is applied before the
            // conversion, so south comes out negative.
            double latitudeCoordinate = string.IsNullOrEmpty(latitude)
                ? 0
                : Convert.ToDouble(latitude, CultureInfo.InvariantCulture);
            return DegreeMinuteToDecimalDegree(isSouth ? -latitudeCoordinate : latitudeCoordinate);
        }

        protected static double LongitudeDecimalDegree(string longitude, bool isWest)
        {
            // Works like the latitude helper: an empty field reads as 0 and west comes out
            // negative.
            double longitudeCoordinate = string.IsNullOrEmpty(longitude)
                ? 0
                : Convert.ToDouble(longitude, CultureInfo.InvariantCulture);
            return DegreeMinuteToDecimalDegree(isWest ? -longitudeCoordinate : longitudeCoordinate);
        }
    }
}
