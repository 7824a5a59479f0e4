using System;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// One entity chosen among the items offered; EntityGuid stays empty until one is chosen.
    /// </summary>
    public class EntityTagProperty : TagProperty
    {
        public List<EntityItem> Items { get; } = new List<EntityItem>();

        public Guid EntityGuid { get; set; } = Guid.Empty;

        public override bool HasValue => EntityGuid != Guid.Empty;

        /// <summary>
        /// Replaces the items offered.
        /// </summary>
        public void SetItems(IEnumerable<EntityItem> items)
        {
            Items.Clear();
            Items.AddRange(items);
        }
    }
}
