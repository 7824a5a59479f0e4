namespace Lantedor.ITS.Common.TravelTimeEngine
{
    /// <summary>
    /// Used to define a location point
    /// </summary>
    public class PointDecimalDegrees
    {
        /// <summary>
        /// Decimal degrees; Node.GetBounds passes them through unchanged as coordinates.
        /// </summary>
        public double Longitude { get; set; }
        public double Latitude { get; set; }
    }
}
