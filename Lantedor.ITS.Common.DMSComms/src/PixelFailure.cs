using System;
using System.Collections.Generic;

namespace DMSComms
{
    /// <summary>
    /// One failed pixel, at one-based column X and row Y, with the kinds of failure found there.
    /// </summary>
    public class PixelFailure
    {
        public int X { get; set; }
        public int Y { get; set; }
        public List<PixelFailureType> FailureList { get; set; } = new List<PixelFailureType>();

        /// <summary>
        /// Adds one entry per bit set in the sign's pixel failure status; bits without a kind are
        /// ignored.
        /// </summary>
        public void AddFailureTypes(int status)
        {
            foreach (PixelFailureType type in Enum.GetValues(typeof(PixelFailureType)))
            {
                if ((status & (int)type) != 0 && !FailureList.Contains(type))
                {
                    FailureList.Add(type);
                }
            }
        }
    }
}
