/*
 * Defines a three-value mode enum and a capacity state enum. Both give explicit numbers, and the 0
 * member is the default value.
 */
namespace Lantedor.ITS.DMS.Common.Models
{
    public enum TssMode
    {
        Offline = 0,
        Online = 1,
        Maint = 2
    }

    public enum CapacityState
    {
        /// <summary>
        /// Unknown sits at 0 so that an unset CapacityState reads as Unknown.
        /// </summary>
        Unknown = 0,
        LowCapacity = 1,
        Normal = 2,
        AtCapacity = 3,
        HighCapacity = 4
    }
}
