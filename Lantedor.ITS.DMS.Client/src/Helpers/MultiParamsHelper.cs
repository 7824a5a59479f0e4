/*
 * Builds the MULTI rendering parameters for a sign from its configuration: colors, justification
 * and page timing are copied as they are, while the spacing values depend on whether the font's
 * own spacing is used.
 */
using DMSComms.Graphics;
using DMSComms.MULTI;
using Lantedor.ITS.DMS.Common.Dms;

namespace Lantedor.ITS.DMS.Client.Helpers
{
    public static class MultiParamsHelper
    {
        public static MultiParams Create(DMSConfiguration dmsConfiguration)
        {
            const int defaultInterSpacing = -1;
            var interCharSpacing = defaultInterSpacing;
            var interLineSpacing = defaultInterSpacing;

            // When the font's own spacing is used, both spacings stay at -1; otherwise the
            // configured values pass through, e.g. InterCharSpacing 2 gives 2.
            if (!dmsConfiguration.UseFontCharSpacing)
            {
                interCharSpacing = dmsConfiguration.InterCharSpacing;
                interLineSpacing = dmsConfiguration.InterLineSpacing;
            }

            return new MultiParams
            {
                BGColor = dmsConfiguration.DefaultBackgroundColor,
                FGColor = dmsConfiguration.DefaultFontColor,
                InterCharSpacing = interCharSpacing,
                InterLineSpacing = interLineSpacing,
                Justification = dmsConfiguration.DefaultJustification,
                PageOnTime = dmsConfiguration.PageOnTime,
                PageOffTime = dmsConfiguration.PageOffTime
            };
        }
    }
}
