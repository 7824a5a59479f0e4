// Stand-in for the platform SDK (Lantedor.Sdk): a map area given by its northwest and southeast corners.
namespace Lantedor.Sdk
{
    public class GeoBounds
    {
        public GeoBounds(GeoCoordinate northwest, GeoCoordinate southeast)
        {
            Northwest = northwest;
            Southeast = southeast;
        }

        public GeoCoordinate Northwest { get; }

        public GeoCoordinate Southeast { get; }
    }
}
