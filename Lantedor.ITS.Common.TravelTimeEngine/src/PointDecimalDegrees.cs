namespace Lantedor.ITS.Common.TravelTimeEngine
{
    /// <summary>
    /// Used to define a location point
    /// </summary>
    public class PointDecimalDegrees
    {
        /// <summary>
        /// Whole-number values; Node.GetBounds passes them through unchanged as coordinates.
        /// </summary>
        public int Longitude { get; set; }
        public int Latitude { get; set; }
    }
}
