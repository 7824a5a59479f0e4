using System;
using System.Collections.Generic;
using System.Linq;
using DMSComms;

namespace Lantedor.ITS.DMS.Common.Dms
{
    /// <summary>
    /// Ordering puts priority messages first and, within the same priority, higher ranks first,
    /// because the final sign flip reverses ascending order.
    /// </summary>
    public class DMSLibraryMsg : IComparable<DMSLibraryMsg>
    {
        public DMSLibraryMsg() { }

        public DMSLibraryMsg(Guid id, string name)
        {
            Id = id;
            Name = name;
        }
        public int DbId { get; set; } = 0;
        public DMSMessage Msg { get; set; }
        public Guid ParentMsgGuid { get; set; }

        public int Rank { get; set; }

        public bool Priority { get; set; }

        public bool Selected { get; set; }

        /// <summary>
        /// [DATETIME]-[TIMEZONE] is the format used to represent a DMS Event when type is [DATE]
        /// so this field will indicate if the multi messages that were built from the [DATE] events failed to fit the DMS's limits.
        /// </summary>
        public bool Activated { get; set; } // Not For Use At This Time (Set To False)

        public Guid Id { get; set; } = Guid.Empty;
        public string Name { get; set; } = "";
        public string Category { get; set; } = "General";
        public List<DMSTag> Tags { get; set; } = new List<DMSTag>();

        /// <summary>
        /// other must not be null. For example, ranks 5 and 3 give 5-3=2, flipped to -2, so rank 5
        /// sorts earlier.
        /// </summary>
        public int CompareTo(DMSLibraryMsg other)
        {
            int result = 0;

            if (result == 0)
            {
                if (Priority && !other.Priority)
                {
                    // A large positive value is used so the result stays negative after the sign
                    // flip.
                    result = 999999;
                }
                else if (!Priority && other.Priority)
                {
                    result = -1;
                }
            }

            if (result == 0)
            {
                result = Rank - other.Rank;
            }

            result *= -1;

            return result;
        }
    }
}
