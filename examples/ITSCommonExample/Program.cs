/*
 * Prints GPS positions from NMEA sentences or shows JSON packets, in one of three modes picked by
 * the first argument. In file mode, a subclass of the serial parser feeds each line of a file into
 * ParseData, so the same events fire as for a port. Subscribe attaches the console handlers before
 * any data is read. The serial and TCP modes run until Enter is pressed, then leave their using
 * block, which disposes the parser. Any other input prints the usage and returns 1.
 */
using System;
using System.IO;
using Lantedor.ITS.Common.ITSCommon.DeviceComms;
using Lantedor.ITS.Common.ITSCommon.GPS.Nmea;

namespace ITSCommonExample
{
    /// <summary>
    /// Prints the positions in NMEA lines read from a file or a serial port, or the JSON objects
    /// received on a TCP port. The library's log goes to standard error.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Every mode needs at least a second argument, and otherwise control falls through to
            // the usage line.
            if (args.Length >= 2 && args[0] == "nmea-file")
            {
                // Subscribe returns its argument with its own type, so ReadFile is callable on the
                // result.
                var parser = Subscribe(new NmeaFileParser());
                parser.ReadFile(args[1]);
                return 0;
            }

            if (args.Length >= 2 && args[0] == "nmea-serial")
            {
                using (var parser = Subscribe(new NmeaParserSerial()))
                {
                    parser.DataTimeout += (s, e) => Console.WriteLine("Timeout: " + e.Message);
                    // The baud rate defaults to 4800 when no third argument is given.
                    parser.Start(args[1], args.Length > 2 ? int.Parse(args[2]) : 4800);
                    Console.WriteLine($"Reading NMEA from {args[1]} (Enter to stop)");
                    // Blocks until Enter is pressed, while the subscribed handlers print what
                    // arrives, and the parser is then disposed on leaving the using.
                    Console.ReadLine();
                }
                return 0;
            }

            if (args.Length >= 2 && args[0] == "json")
            {
                using (var parser = new JsonTcpSocketParser(int.Parse(args[1])))
                {
                    parser.JsonPacketReceived += (s, e) => Console.WriteLine("JSON packet: " + e.Json);
                    parser.JsonPacketError += (s, e) => Console.WriteLine($"JSON error: {e.ErrorMessage} '{e.Packet}'");
                    parser.Start();
                    Console.WriteLine($"Listening for JSON on TCP port {args[1]} (Enter to stop)");
                    Console.ReadLine();
                }
                return 0;
            }

            Console.WriteLine("Usage: nmea-file PATH | nmea-serial PORT [BAUD] | json TCPPORT");
            return 1;
        }

        /// <summary>
        /// The constraint keeps the caller's derived type, and handlers are attached before Start
        /// or ReadFile so that no sentence is missed.
        /// </summary>
        private static T Subscribe<T>(T parser) where T : NmeaParserSerial
        {
            parser.RmcSentenceReceived += (s, e) =>
            {
                var r = e.RmcSentence;
                Console.WriteLine(r.HasFix
                    ? $"RMC {r.Timestamp:yyyy-MM-dd HH:mm:ss}Z lat {r.Latitude:F5} lon {r.Longitude:F5} speed {r.Speed:F1} km/h heading {r.Heading:F1}"
                    : "RMC no fix");
            };
            parser.GgaSentenceReceived += (s, e) =>
            {
                var g = e.GgaSentence;
                // A GGA sentence without a fix still reports its satellite count.
                Console.WriteLine(g.HasFix
                    ? $"GGA {g.Timestamp:HH:mm:ss}Z lat {g.Latitude:F5} lon {g.Longitude:F5} alt {g.Altitude:F1} m, fix {g.FixType}, {g.NumSatellites} satellites"
                    : $"GGA no fix ({g.NumSatellites} satellites)");
            };
            parser.NmeaError += (s, e) => Console.WriteLine("NMEA error: " + e.ErrorMessage);
            return parser;
        }

        /// <summary>
        /// Hands the lines of a file to the parser, as the serial port would.
        /// </summary>
        private class NmeaFileParser : NmeaParserSerial
        {
            /// <summary>
            /// File.ReadLines streams the file, so a long log is not loaded whole, and each line
            /// reaches ParseData without its line ending.
            /// </summary>
            public void ReadFile(string path)
            {
                foreach (var line in File.ReadLines(path))
                    ParseData(line);
            }
        }
    }
}
