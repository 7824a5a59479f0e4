/*
 * Wraps a list of link id strings, the type of Route.RouteLinkIdList.
 */
using System.Collections.Generic;

namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class LinkIdList
    {
        public List<string> Link { get; set; }
    }
}
