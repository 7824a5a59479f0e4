/*
 * Pairs a category string with a DmsGuid, plus a DbId starting at 0.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Dms
{
    public class CategoryFilter
    {
        public int DbId { get; set; } = 0;

        public string Category { get; set; }

        public Guid DmsGuid { get; set; }
    }
}
