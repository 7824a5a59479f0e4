/*
 * Builds the MULTI text for any IAvailabilityTag. ParseTag splits the tag on the tag's own
 * separator, dropping empty pieces, reads the entity GUID from the second piece, and asks the tag
 * for availability and capacity. Pieces are then matched by their first character: '?' gives a
 * description, '!' and '^' give the message and color used at zero availability, '~' and '\' the
 * message and color used when availability reaches capacity, '#' a default color, and '&'
 * thresholds that map availability levels to a color and an optional message. Thresholds are
 * parsed again on each lookup, and colored text is closed with a return to the configured
 * foreground color.
 */
using Lantedor.ITS.DMS.Common.Contracts;
using DMSComms.Graphics;
using DMSComms.MULTI;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ITS.DMS.Common.Multi.Util
{
    public static class AvailabilityTagHelper
    {
        public const string DescriptionIndicator = "?";
        public const string DefaultMessageColorIndicator = "#";

        public const string EmptyMessageColorIndicator = "\\";

        public const string EmptyMessageIndicator = "~";

        public const string MaxColorIndicator = "^";
        public const string MaxColorName = "maxColor";

        public const string MaxMessageIndicator = "!";

        public const string ThresholdIndicator = "&";

        private const string LeftJ = "[jl2]";

        private const string RightJ = "[jl4]";

        /// <summary>
        /// Returns false, writing nothing, when there are fewer than two pieces, the second piece
        /// is not a GUID, or the tag cannot report availability; a blank tag throws.
        /// </summary>
        public static bool ParseTag(this IAvailabilityTag availabilityTag, string tag, out string result)
        {
            if (string.IsNullOrWhiteSpace(tag))
            {
                throw new InvalidOperationException("tag must not be null or empty");
            }

            result = string.Empty;

            var parts = GetParts(availabilityTag, tag);

            // Empty pieces were already removed, so doubled separators do not shift the GUID out
            // of the second position.
            if (parts.Count() < 2)
            {
                availabilityTag.Logger.Error($@"Unable to parse entity ID from tag: {tag}");
                return false;
            }

            // Get entity GUID
            Guid entityGuidToParse;
            if (!Guid.TryParse(parts.ElementAt(1), out entityGuidToParse))
            {
                availabilityTag.Logger.Error($@"Invalid entity ID: {parts.ElementAt(1)}");
                return false;
            }

            // Attempt to get availability
            int avail;
            if (!availabilityTag.GetAvailability(entityGuidToParse, out avail))
            {
                // do not write a message when availability cannot be determined
                return false;
            }

            // Availability should not be negative
            avail = avail < 1 ? 0 : avail;

            // Availability below 1 has been clamped to 0 by this point, so -3 takes the same path
            // as zero.
            AddDescription(parts, availabilityTag.IsJustified, out result);

            string tempString;
            // Zero availability uses the '!' message and the '^' color.
            if (avail == 0)
            {
                // FULL or EMPTY
                PerformTextReplacement(parts, MaxMessageIndicator, MaxColorIndicator, avail, out tempString);
            }
            else
            {
                int maxCap;
                // If capacity cannot be read the tag falls through to the normal path; with
                // capacity 200, availability of 200 or 250 uses the '~' message and the '\' color.
                if (availabilityTag.GetCapacity(entityGuidToParse, out maxCap) && avail >= maxCap)
                {
                    PerformTextReplacement(parts, EmptyMessageIndicator, EmptyMessageColorIndicator, avail, out tempString);
                }
                else
                {
                    // Set the default to the availability value
                    tempString = $@"{avail}";

                    // If there is a default message, it will override the availability
                    var defaultMessage = parts.FirstOrDefault(x => x.StartsWith(DefaultMessageColorIndicator));
                    // Text after '#' must be an integer color code, since GetColoredMessage parses
                    // it with int.Parse and throws otherwise.
                    if (!string.IsNullOrEmpty(defaultMessage))
                    {
                        // Set tagString to generic message (all colors)
                        tempString = GetColoredMessage(defaultMessage.Substring(1), $@"{avail}");
                    }

                    // Else if there are thresholds, then the default foreground is the one assigned to that threshold level
                    var thresholdColor = GetColorFromThreshold(GetThresholds(parts), avail);
                    // A matching threshold overrides the '#' color: with pieces "&10&1" and
                    // "&50&2" and availability 30, the 50 threshold wins, giving color code 2
                    // around the text "30".
                    var thresholdMessage = GetMessageFromThreshold(GetThresholds(parts), avail);
                    if (thresholdColor != null)
                    {
                        var tempColor = thresholdColor.ToString();
                        // A blank threshold message falls back to the availability number.
                        var tempMessage = string.IsNullOrWhiteSpace(thresholdMessage) ? $@"{avail}" : thresholdMessage ?? "";
                        tempString = GetColoredMessage(tempColor, tempMessage);
                    }
                }
            }

            // A bare '?' piece still adds [jl4] here, while AddDescription adds [jl2] only when
            // text follows the '?'.
            if (availabilityTag.IsJustified || !string.IsNullOrWhiteSpace(parts.FirstOrDefault(x => x.StartsWith(DescriptionIndicator))))
            {
                result += RightJ;
            }

            result += tempString;
            
            return true;
        }

        /// <summary>
        /// A justified tag always gets [jl2], even with no description; an unjustified one gets it
        /// only when a '?' piece carries text.
        /// </summary>
        private static void AddDescription(IEnumerable<string> parts, bool justify, out string result)
        {
            result = string.Empty;

            var desc = parts.FirstOrDefault(x => x.StartsWith(DescriptionIndicator));
            if (justify || !string.IsNullOrWhiteSpace(desc) && desc.Length > 1)
            {
                // Include description
                result += LeftJ;

                if (!string.IsNullOrWhiteSpace(desc))
                {
                    result += desc.Substring(1);
                }
            }
        }

        private static string GetColoredMessage(string colorString, string msg)
        {
            // The number is cast to DMSColor without checking that it is a defined color; a
            // non-numeric string throws.
            return MultiUtils.CreateSimpleForegroundColorTag((DMSColor)int.Parse(colorString)) + msg + "[ConfiguredForegroundColor]";
        }

        private static IEnumerable<string> GetParts(IAvailabilityTag availabilityTag, string tag)
        {
            availabilityTag.Logger.Debug($@"Parsing tag from extension: {tag}");

            // A string array is used so the separator may be longer than one character.
            var split = new string[] { availabilityTag.TagSeparator };
            return tag.Split(split, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// False for non-numeric text and for numbers that DMSColor does not define.
        /// </summary>
        private static bool IsStringColor(string str)
        {
            try
            {
                var numericValue = int.Parse(str);
                return Enum.IsDefined(typeof(DMSColor), numericValue);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Starts from the bare number. With no text after textIndicator, a matching threshold may
        /// supply a color and message. With text, an explicit color piece wins, then a threshold
        /// color, then uncolored text.
        /// </summary>
        private static void PerformTextReplacement(
            IEnumerable<string> parts,
            string textIndicator,
            string colorIndicator,
            int availability,
            out string result)
        {
            result = $@"{availability}";

            var maxString = parts.FirstOrDefault(x => x.StartsWith(textIndicator));

            // If there is not a max message (e.g. "!PARKING FULL")
            // Or, there is just an empty "!" (no message after it)
            if (string.IsNullOrWhiteSpace(maxString) || maxString.Length < 2)
            {
                // Does the threshold have a color?
                var maxColor = GetColorFromThreshold(GetThresholds(parts), availability);
                var maxMessageText = GetMessageFromThreshold(GetThresholds(parts), availability);
                if (maxColor != null)
                {
                    var tempColor = maxColor.ToString();
                    var tempMessage = string.IsNullOrWhiteSpace(maxMessageText) ? $@"{availability}" : maxMessageText ?? "";

                    result = GetColoredMessage(tempColor, tempMessage);
                }
                return;
            }

            // There is a message after the indicator.  Let's move the indicator off of the front.
            maxString = maxString.Substring(1);

            // Find a color assigned to the message
            var maxColorString = parts.FirstOrDefault(x => x.StartsWith(colorIndicator));

            // A missing color piece, or a bare indicator with no number after it, falls back to
            // the threshold color.
            if (string.IsNullOrWhiteSpace(maxColorString) || maxColorString.Length < 2)
            {
                // Does the threshold have a color?
                var maxColor = GetColorFromThreshold(GetThresholds(parts), availability);
                if (maxColor != null)
                {
                    result = GetColoredMessage(maxColor.ToString(), maxString ?? "");
                    return; ;
                }

                // No color anywhere for the result
                result = maxString;
                return;
            }

            // Remove the color indicator
            maxColorString = maxColorString.Substring(1);

            // Check to ensure the color is actually a color
            if (!IsStringColor(maxColorString))
            {
                // An explicit color that is not a defined DMSColor drops coloring altogether; the
                // threshold color is not tried here.
                result = maxString;
                return;
            }

            result = GetColoredMessage(maxColorString, maxString);
        }

        /// <summary>
        /// Each piece has the form
        /// &amp;&lt;availability&gt;&amp;&lt;color&gt;[&amp;&lt;message&gt;];
        /// "&amp;25&amp;3&amp;Few&amp;left" gives availability 25, color code 3 and message
        /// "Few&amp;left". A non-numeric field throws, and so does a piece with no color field.
        /// </summary>
        private static IEnumerable<ThresholdTagHolder>
            GetThresholds(IEnumerable<string> parts)
        {
            var thresholds = new List<ThresholdTagHolder>();
            foreach (var x in parts)
            {
                if (x.StartsWith(ThresholdIndicator) && !string.IsNullOrWhiteSpace(x) && x.Length >= 2)
                {
                    var seperatedStrings = x.Substring(1).Split(Convert.ToChar(ThresholdIndicator));
                    var configAvailability = Convert.ToInt32(seperatedStrings[0]);
                    var configForegroundColorId = int.Parse(seperatedStrings[1]);
                    var customMessage = GetCustomMessageFromParts(seperatedStrings);
                    thresholds.Add(new ThresholdTagHolder(configAvailability, (DMSColor)configForegroundColorId, customMessage));
                }
            }
            // Ascending order makes the first match in the lookups below the smallest threshold at
            // or above the availability.
            return thresholds.OrderBy(threshold => threshold.Availability);
        }

        /// <summary>
        /// Rejoins everything after the color field with '&amp;', so a message may itself contain
        /// '&amp;'; with fewer than three fields the message is empty.
        /// </summary>
        private static string GetCustomMessageFromParts(string[] seperatedStrings)
        {
            var result = string.Empty;

            if (seperatedStrings.Length < 3)
                return result;

            if (seperatedStrings.Length >= 3)
                result += seperatedStrings[2];

            for (var index = 3; index < seperatedStrings.Length; index++)
            {
                result += "&" + seperatedStrings[index];
            }
            return result;
        }

        private static int? GetColorFromThreshold(IEnumerable<ThresholdTagHolder> thresholds, int availability)
        {
            // Availability above every threshold finds none: with thresholds 10 and 50,
            // availability 60 returns null.
            var thresh = thresholds.FirstOrDefault(x => availability <= x.Availability);
            // A holder whose fields are all null counts as no threshold.
            if (thresh == null || thresh.Equals(new ThresholdTagHolder()))
            {
                return null;
            }
            var color = (int)thresh.Color;
            return color;
        }

        /// <summary>
        /// Uses the same match as GetColorFromThreshold, so the color and the message always come
        /// from the same threshold.
        /// </summary>
        private static string GetMessageFromThreshold(IEnumerable<ThresholdTagHolder> thresholds, int availability)
        {
            var thresh = thresholds.FirstOrDefault(x => availability <= x.Availability);
            if (thresh == null || thresh.Equals(new ThresholdTagHolder()))
            {
                return null;
            }
            return thresh.CustomMessage;
        }
    }

    /// <summary>
    /// One parsed threshold piece, with value equality over all three fields.
    /// </summary>
    public sealed class ThresholdTagHolder
    {
        public int? Availability { get; }
        public DMSColor? Color { get; }
        public string CustomMessage { get; }

        /// <summary>
        /// Leaves all fields null; the lookups treat such a holder as no threshold.
        /// </summary>
        public ThresholdTagHolder() { }

        public ThresholdTagHolder(int availability, DMSColor color, string customMessage = "")
        {
            Availability = availability;
            Color = color;
            CustomMessage = customMessage;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            var other = obj as ThresholdTagHolder;
            return other != null && Equals(other);
        }

        /// <summary>
        /// Combines the three fields with the multiplier 397 inside unchecked so overflow wraps;
        /// equal holders hash alike, as Equals requires.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Availability.GetHashCode();
                hashCode = (hashCode * 397) ^ Color.GetHashCode();
                hashCode = (hashCode * 397) ^ (CustomMessage != null ? CustomMessage.GetHashCode() : 0);
                return hashCode;
            }
        }

        private bool Equals(ThresholdTagHolder other)
        {
            if (other == null)
            {
                return false;
            }
            // Nullable comparisons treat two nulls as equal, so two empty holders are equal.
            return Availability == other.Availability && Color == other.Color && CustomMessage == other.CustomMessage;
        }
    }
}
