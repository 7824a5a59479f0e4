using System;

namespace Lantedor.ITS.DMS.Client.Multi.Properties
{
    /// <summary>
    /// An entity offered for selection (a route, a parking zone, a placeholder...).
    /// </summary>
    public class EntityItem
    {
        public string Name { get; set; }

        public Guid Guid { get; set; }
    }
}
