// Stand-in for the platform SDK (Lantedor.Sdk): a point on the map in decimal degrees.
namespace Lantedor.Sdk
{
    public class GeoCoordinate
    {
        public GeoCoordinate(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }
    }
}
