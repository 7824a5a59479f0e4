/*
 * Groups one status reply: a response status plus the node, link and route status lists, each as
 * its own wrapper object.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    // GET http://<server-url>/<username>/<password>/Status
    internal class ExtStatus
    {
        public ResponseStatus ResponseStatus { get; set; }
        public NodeStatusList NodeStatusList { get; set; }
        public ExtLinkStatusList LinkStatusList { get; set; }
        public ExtRouteStatusList RouteStatusList { get; set; }
    }
}
