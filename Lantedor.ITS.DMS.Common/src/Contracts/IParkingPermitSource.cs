/*
 * Supplies a sequence of ParkingPermitModel values through a single method.
 */
using Lantedor.ITS.DMS.Common.Models;
using System.Collections.Generic;

namespace Lantedor.ITS.DMS.Common.Contracts
{
    public interface IParkingPermitSource
    {
        IEnumerable<ParkingPermitModel> GetParkingPermits();
    }
}
