/*
 * Chooses font sources for a sign from its configuration: signs that support fonts get fonts
 * fetched from the sign through the control service, others get the sign's default font and an
 * empty font list.
 */
using DMSComms;
using DMSComms.Contracts;
using System.Collections.Generic;
using Lantedor.ITS.DMS.Common.Dms;
using Lantedor.ITS.DMS.Client.Contracts;
using Lantedor.ITS.DMS.Client.FontProviders;

namespace Lantedor.ITS.DMS.Client.Helpers
{
    public static class FontHelper
    {
        public static IFontProvider CreateFontProvider(DMSInfo dms, IDMSControlService service)
        {
            return dms.Config.SupportsFont
                ? new CachingFontProvider(dms.Id, dms.Font, service)
                : new DefaultFontProvider(dms.Font, new List<Font>());
        }

        public static IEnumerable<FontEntry> GetAvailableFonts(DMSInfo dms, IDMSControlService service)
        {
            return dms.Config.SupportsFont
                ? service.GetAllFontsForSign(dms.Id, false, out _, dms.Config.FontQueryTimeoutSeconds * 1000)
                : new List<FontEntry>();
        }
    }
}
