/*
 * Sign record keyed by its entity guid, holding its location, pixel size and font guid. ToString
 * shows only the entity guid.
 */
using System;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class Dms : DbModel
    {
        public Guid DmsEntityGuid { get; set; }

        public string DmsLocation { get; set; }

        public int DmsHeightPixels { get; set; }

        public int DmsWidthPixels { get; set; }

        public Guid DmsFontGuid { get; set; }

        public override string ToString() => $"Dms: {DmsEntityGuid}";
    }
}
