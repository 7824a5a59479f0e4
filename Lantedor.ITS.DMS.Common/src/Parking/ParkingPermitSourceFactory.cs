/*
 * Creates the parking permit source, which is always a Free Flow source built on the given engine.
 */
using Lantedor.Sdk;

namespace Lantedor.ITS.DMS.Common.Parking
{
    public class ParkingPermitSourceFactory
    {
        public static Contracts.IParkingPermitSource CreateParkingPermitSource(IEngine engine)
        {
            return new FreeFlow.FreeFlowParkingPermitSource(engine);
        }
    }
}
