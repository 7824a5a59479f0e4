/*
 * Nested containers for a link inventory: a list of items, each pairing an organization with a
 * list of Link objects.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    
        // GET http://<server-url>/<username>/<password>/LinkInventory
        internal class LinkInventory
        {
            public List<LinkInventoryItem> LinkInventoryItem { get; set; }
        }
        internal class LinkInventoryItem
        {
            public OrganizationInformation OrganizationInformation { get; set; }
            public LinkList LinkList { get; set; }
        }
        internal class LinkList
        {
            /// <summary>
            /// Links arrive here without start or end nodes until a caller sets them.
            /// </summary>
            public List<Link> Link { get; set; }
        }   
}
