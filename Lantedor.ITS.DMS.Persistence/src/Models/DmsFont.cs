/*
 * Font record holding its guid, its XML definition and a default flag. ToString shows only the
 * guid.
 */
using System;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class DmsFont : DbModel
    {
        public Guid DmsFontGuid { get; set; }
        public string DmsFontXml { get; set; }

        public bool IsDefault { get; set; }

        public override string ToString() => $"DmsFont: {DmsFontGuid}";
    }
}
