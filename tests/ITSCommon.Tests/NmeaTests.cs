/*
 * Feeds NMEA sentences to a subclass of NmeaParserSerial and checks the parsed RMC and GGA values
 * and the error texts. Parser collects every RMC, GGA or error event into one list. Parse clears
 * that list, parses one line and requires exactly one result. Dates are built from today's UTC
 * date, since a year other than the current one is reported as an error.
 */
using System;
using System.Collections.Generic;
using Lantedor.ITS.Common.ITSCommon.GPS.Nmea;
using Xunit;

namespace ITSCommon.Tests
{
    public class NmeaTests
    {
        private class Parser : NmeaParserSerial
        {
            public readonly List<object> Received = new List<object>();

            public Parser()
            {
                RmcSentenceReceived += (s, e) => Received.Add(e.RmcSentence);
                GgaSentenceReceived += (s, e) => Received.Add(e.GgaSentence);
                NmeaError += (s, e) => Received.Add(e.ErrorMessage);
            }

            public object Parse(string line)
            {
                Received.Clear();
                ParseData(line);
                return Assert.Single(Received);
            }
        }

        /// <summary>
        /// Formatted as ddMMyy, the layout of the RMC date field.
        /// </summary>
        private static readonly string Today = DateTime.UtcNow.ToString("ddMMyy");

        [Fact]
        public void RmcAndGgaGivePositionTimeFixAndSatellites()
        {
            var parser = new Parser();

            // 3723.2476 N is 37 degrees plus 23.2476 minutes, and 37 + 23.2476/60 = 37.38746.
            // 12158.3418 W gives 121 + 58.3418/60 = 121.97236, negated because it is west. Speed
            // 10.0 knots times 1.852 gives 18.52.
            var rmc = Assert.IsType<RmcSentence>(parser.Parse($"$GPRMC,161146,A,3723.2476,N,12158.3418,W,10.0,26.09,{Today},,,A*62\r\n"));
            Assert.True(rmc.HasFix);
            Assert.Equal(37.38746, rmc.Latitude, 5);
            Assert.Equal(-121.97236, rmc.Longitude, 5);
            Assert.Equal(18.52, rmc.Speed, 5);
            Assert.Equal(26.09, rmc.Heading, 5);
            // The hhmmss field 161146 is joined to today's UTC date.
            Assert.Equal(DateTime.UtcNow.Date.AddHours(16).AddMinutes(11).AddSeconds(46), rmc.Timestamp);

            // S and E flip the signs compared with the RMC line. This line has no trailing CRLF
            // and is still parsed.
            var gga = Assert.IsType<GgaSentence>(parser.Parse("$GPGGA,161229,3723.2475,S,12158.3416,E,1,07,1.0,9.0,M,,,,0000*18"));
            Assert.True(gga.HasFix);
            Assert.Equal(-37.38746, gga.Latitude, 5);
            Assert.Equal(121.97236, gga.Longitude, 5);
            Assert.Equal(9.0, gga.Altitude);
            Assert.Equal(1, gga.FixType);
            Assert.Equal(7, gga.NumSatellites);
            Assert.Equal(new TimeSpan(16, 12, 29), gga.Timestamp.TimeOfDay);
        }

        [Fact]
        public void NoFixWhenTooFewSatellitesOrRmcInvalid()
        {
            // With a minimum of 4 satellites, the 03 satellites in this GGA line are too few.
            // HasFix is then false and the latitude is 91, outside the -90 to 90 range.
            var parser = new Parser { GgaMinimumSatellites = 4 };

            var gga = Assert.IsType<GgaSentence>(parser.Parse("$GPGGA,161229,3723.2475,N,12158.3416,W,1,03,1.0,9.0,M,,,,0000*18"));
            Assert.False(gga.HasFix);
            Assert.Equal(91, gga.Latitude);

            // Status V marks the RMC fix as not valid, and the position fields are empty.
            var rmc = Assert.IsType<RmcSentence>(parser.Parse($"$GPRMC,161146,V,,,,,,,{Today},,,N*62"));
            Assert.False(rmc.HasFix);
        }

        [Fact]
        public void BadChecksumOrStaleYearRaisesNmeaError()
        {
            var parser = new Parser();

            // A one-digit checksum such as *6 is not accepted as the checksum at the end of the
            // sentence.
            Assert.Equal("Checksum not present at end of sentence.",
                parser.Parse($"$GPRMC,161146,A,3723.2476,N,12158.3418,W,0.92,26.09,{Today},,,A*6"));

            // Only the year differs from an otherwise good sentence, and a year ago gives the year
            // error.
            var lastYear = DateTime.UtcNow.AddYears(-1).ToString("ddMMyy");
            Assert.Equal("Year does not match the current year.",
                parser.Parse($"$GPRMC,161146,A,3723.2476,N,12158.3418,W,0.92,26.09,{lastYear},,,A*62"));
        }

        [Fact]
        public void NonNumericGgaSatelliteCountRaisesNmeaError()
        {
            // The satellite field 0? cannot be read as a number.
            Assert.Equal("Invalid fix quality or satellite count in GGA sentence.",
                new Parser().Parse("$GPGGA,161229,3723.2475,N,12158.3416,W,1,0?,1.0,9.0,M,,,,0000*18"));
        }
    }
}
