/*
 * Nested containers for a node inventory: a list of items, each pairing an organization with a
 * list of Node objects.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    // GET http://<server-url>/<username>/<password>/NodeInventory
    internal class NodeInventory
    {
        public List<NodeInventoryItem> NodeInventoryItem { get; set; }
    }
    internal class NodeInventoryItem
    {
        public OrganizationInformation OrganizationInformation { get; set; }
        public NodeList NodeList { get; set; }
    }

    internal class NodeList
    {
        public List<Node> Node { get; set; }
    }
  
}
