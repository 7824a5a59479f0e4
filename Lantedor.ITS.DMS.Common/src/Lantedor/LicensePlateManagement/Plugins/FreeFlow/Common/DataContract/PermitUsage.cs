using System.Runtime.Serialization;

namespace Lantedor.LicensePlateManagement.Plugins.FreeFlow.Common.DataContract
{
    /// <summary>
    /// Per-permit share of a parking lot; Allocated is the space count the permit may use and Usage
    /// the count currently taken.
    /// </summary>
    [DataContract]
    public class PermitUsage
    {
        /// <summary>
        ///     Number of spaces this permit has access to in the parking lot
        /// </summary>
        [DataMember]
        public int Allocated { get; set; }

        /// <summary>
        ///     Unique System Id of permit
        /// </summary>
        [DataMember]
        public System.Guid PermitId { get; set; }

        /// <summary>
        ///     Permit name
        /// </summary>
        [DataMember]
        public string PermitName { get; set; }

        /// <summary>
        ///     Number of spaces with this permit in the parking lot
        /// </summary>
        [DataMember]
        public int Usage { get; set; }
    }
}
