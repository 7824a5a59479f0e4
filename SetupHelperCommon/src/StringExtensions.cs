using System;

namespace SetupHelperCommon
{
    /// <summary>
    /// Extension methods for <see cref="string"/>
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// Converts a <see cref="string"/> to than <see cref="bool"/>. If the <see cref="string"/> is <see langword="null"/> or
        /// empty, or not parsable, the value will be <see langword="false"/>.
        /// </summary>
        /// <param name="value">String to convert</param>
        /// <returns><see langword="true"/> if <paramref name="value"/> is "true" (ignoring case).
        /// <see langword="false"/> in all other cases.</returns>
        public static bool ToBoolean(this string value)
        {
            // Null, empty and whitespace return false without calling TryParse.
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            // Only "true" or "false" in any case, with surrounding whitespace allowed, parse; "1"
            // or "yes" give false.
            return bool.TryParse(value, out bool result) && result;
        }
    }
}
