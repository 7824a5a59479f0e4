/*
 * A data contract with no members, so it serializes as an empty request.
 */
using System.Runtime.Serialization;

namespace Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract
{
    [DataContract]
    public class TenantOccupancyRequest
    {
    }
}
