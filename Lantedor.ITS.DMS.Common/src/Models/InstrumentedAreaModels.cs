/*
 * Plain data classes describe a monitored area and its latest count, capacity state, mode and
 * capacity, and a static helper turns a CapacityState value into display text.
 */
using System;

namespace Lantedor.ITS.DMS.Common.Models
{
    public class InstrumentedAreaModel
    {
        public Guid Guid { get; set; }
        public string Name { get; set; }
        public InstrumentedAreaStatus Status { get; set; }
    }

    public class InstrumentedAreaStatus
    {
        /// <summary>
        /// Defaults to the UTC time of construction, so a status built without an explicit time
        /// reads as just updated.
        /// </summary>
        public DateTime LastUpdateTime { get; set; } = DateTime.UtcNow;
        public int CurrentCount { get; set; }
        public CapacityState CapacityState { get; set; }
        public TssMode Mode { get; set; }
        public int Capacity { get; set; }
    }

    public static class CapacityStateString
    {
        public static string GetString(CapacityState state)
        {
            switch (state)
            {
                case CapacityState.LowCapacity:
                    return "Low Capacity";
                case CapacityState.Normal:
                    return "Normal";
                case CapacityState.AtCapacity:
                    return "At Capacity";
                case CapacityState.HighCapacity:
                    return "High Capacity";
                // Any value not matched above, including a number cast to CapacityState that no
                // member defines, yields "Unknown".
                default:
                    return "Unknown";
            }
        }
    }
}
