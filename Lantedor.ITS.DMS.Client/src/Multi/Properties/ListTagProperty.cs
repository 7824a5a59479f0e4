using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// One value chosen among the items offered; an item whose value is null stands for no choice.
    /// </summary>
    public class ListTagProperty : TagProperty
    {
        public List<ListItem> Items { get; } = new List<ListItem>();

        public object Value { get; set; }

        public override bool HasValue => Value != null;
    }
}
