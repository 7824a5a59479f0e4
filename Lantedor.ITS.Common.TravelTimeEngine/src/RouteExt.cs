/*
 * Route extension data: the identifiers read by Route.IsPrivate and the short name.
 */
namespace Lantedor.ITS.Common.TravelTimeEngine
{
    public class RouteExt
    {
        public ExternalIdentifiers ExternalIdentifiers { get; set; }

        public string ShortName { get; set; }
    }
}
