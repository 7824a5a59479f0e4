using System;
using System.Collections.Generic;

namespace DMSComms
{
    /// <summary>
    /// One pixel test, identified by its Guid, from its request until it completes.
    /// </summary>
    public class PixelTestResults
    {
        public Guid Guid { get; set; } = Guid.NewGuid();
        public DateTime TestRequestedTimeUtc { get; set; } = DateTime.UtcNow;
        public DateTime TestCompletionTimeUtc { get; set; } = DateTime.MinValue;
        public bool IsComplete { get; set; }
        public bool Success { get; set; }
        public List<PixelFailure> PixelFailures { get; set; } = new List<PixelFailure>();
        public List<string> ErrorMeesages { get; set; } = new List<string>();
    }
}
