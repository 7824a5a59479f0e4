using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Data;
using Lantedor.Plugins.MobilePBP.PaymentProviderAPI.Tracing;

namespace Lantedor.Plugins.Pbp.NorreLin.Providers
{
    /// <summary>
    /// Represents a zones provider that retrieves all zones from the specified permit types file.
    /// </summary>
    public sealed class ZonesProvider : IZonesProvider
    {
        /// <summary>
        /// Gets the zones.
        /// </summary>
        /// <param name="permitTypesFilePath">The permit types file path.</param>
        /// <param name="log">Logger function.</param>
        /// <returns>
        /// The zones read from the file, or null if the file is missing or cannot be parsed.
        /// </returns>
        public IList<PayServiceZone> GetZones(string permitTypesFilePath, Action<LogMessageArgs> log)
        {
            IList<PayServiceZone> listPayServiceZones = null;
            // A null or missing path returns null, not an empty list.
            if (!File.Exists(permitTypesFilePath))
            {
                log(new LogMessageArgs($"The permit types file does not exist!", TraceSeverity.Error));
                return null;
            }

            try
            {
                listPayServiceZones = new List<PayServiceZone>();

                // Splitting on '\r' and '\n' separately turns each CRLF into an empty entry, which
                // the Where then drops. Blank lines are dropped the same way.
                var permitTypesLines = File.ReadAllText(permitTypesFilePath)
                    .Split(new[] { '\r', '\n' }).Where(type => !string.IsNullOrWhiteSpace(type));

                foreach (var permitType in permitTypesLines)
                {
                    // Only the first two fields are used and are not trimmed. For example,
                    // "A1,North,x" gives "A1" and "North".
                    var permitTypeDetails = permitType.Split(',');
                    // A line without a comma throws IndexOutOfRangeException, which is caught
                    // below, so the whole file yields null.
                    listPayServiceZones.Add(new PayServiceZone(permitTypeDetails[0], permitTypeDetails[1]));
                }
            }
            catch (Exception e)
            {
                log(new LogMessageArgs("Unable to parse the permit type file", TraceSeverity.Error, e));
                return null;
            }

            return listPayServiceZones;
        }
    }
}
