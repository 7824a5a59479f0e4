/*
 * Turns each string that the SerialParser base hands to ParseData into an RMC or GGA sentence
 * object and raises one event for each decoded sentence. ParseData reads the sentence type from
 * the three characters after the '$' and the constellation. It then builds the matching sentence,
 * whose constructor does the validation and decoding, and turns an InvalidNmeaSentenceException
 * into an NmeaError event. Other sentence types are logged and dropped, and each handled type can
 * be switched off through its Process flag.
 */
namespace Lantedor.ITS.Common.ITSCommon.GPS.Nmea
{
    using DeviceComms;
    using Sdk.Diagnostics.Logging.Core;
    using System;

    public class NmeaParserSerial : SerialParser
    {
        private readonly Logger _logger = Logger.CreateClassLogger(typeof(NmeaParserSerial));

        public event EventHandler<RmcReceivedEventArgs> RmcSentenceReceived;
        public event EventHandler<GgaReceivedEventArgs> GgaSentenceReceived;
        public event EventHandler<NmeaErrorEventArgs> NmeaError;

        public bool ProcessRmcSentences { get; set; } = true;
        public bool ProcessGgaSentences { get; set; } = true;
        /// <summary>
        /// Passed to every GgaSentence. A GGA with fewer satellites than this is reported with
        /// HasFix false, not as an error.
        /// </summary>
        public int GgaMinimumSatellites { get; set; } = 3;

        protected override void ParseData(string data)
        {
            _logger.TraceDebug("Parsing NMEA sentence '" + data + "'");

            try
            {
                // Check that data holds at least "$" + constellation (2) + sentence type (3)
                if (string.IsNullOrWhiteSpace(data) || data.Length < 6)
                {
                    throw new InvalidNmeaSentenceException("Invalid packet received; minimum length (6) not met.");
                }

                // Get sentence
                if (ProcessRmcSentences && string.Compare(data.Substring(3, 3), "RMC", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Remove trailing whitespace and line breaks
                    data = data.TrimEnd(' ', '\n', '\r');

                    // The trim has to come first because NmeaSentence requires the '*' to sit
                    // exactly three characters from the end, so a trailing CR or LF would fail
                    // that check.
                    var sentence = new RmcSentence(data);
                    OnRmcSentenceReceived(sentence);
                }
                else if (ProcessGgaSentences && string.Compare(data.Substring(3, 3), "GGA", StringComparison.InvariantCultureIgnoreCase) == 0)
                {
                    // Remove trailing whitespace and line breaks
                    data = data.TrimEnd(' ', '\n', '\r');

                    var sentence = new GgaSentence(data, GgaMinimumSatellites);
                    OnGgaSentenceReceived(sentence);
                }
                else
                {
                    _logger.TraceDebug("Ignoring sentence.");
                }
            }
            catch (InvalidNmeaSentenceException ex)
            {
                // Only InvalidNmeaSentenceException becomes an NmeaError. Other exceptions raised
                // while decoding, such as a FormatException from a bad number, leave ParseData.
                OnNmeaError(ex.Message);
                return;
            }
        }

        private void OnRmcSentenceReceived(RmcSentence sentence)
        {
            RmcSentenceReceived?.Invoke(this, new RmcReceivedEventArgs { RmcSentence = sentence });
        }

        private void OnGgaSentenceReceived(GgaSentence sentence)
        {
            GgaSentenceReceived?.Invoke(this, new GgaReceivedEventArgs() { GgaSentence = sentence });
        }

        private void OnNmeaError(string errorMsg)
        {
            NmeaError?.Invoke(this, new NmeaErrorEventArgs() { ErrorMessage = errorMsg });
        }
    }

    public class RmcReceivedEventArgs : EventArgs
    {
        public RmcSentence RmcSentence { get; set; }
    }

    public class GgaReceivedEventArgs : EventArgs
    {
        public GgaSentence GgaSentence { get; set; }
    }
}
