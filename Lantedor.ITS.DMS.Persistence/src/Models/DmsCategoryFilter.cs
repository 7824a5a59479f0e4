/*
 * One category name linked to a sign by its entity guid.
 */
using System;

namespace Lantedor.ITS.DMS.Persistence.Models
{
    public class DmsCategoryFilter : DbModel
    {
        public string Category { get; set; }

        public Guid DmsEntityGuid { get; set; }
    }

}
