/*
 * Font XML stored for one sign under a font index, keyed by the sign's entity guid.
 */
using System;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class DmsSignFont : DbModel
    {
        public Guid DmsEntityGuid { get; set; }

        public int DmsFontIndex { get; set; }

        public string DmsFontXml { get; set; }
    }
}
