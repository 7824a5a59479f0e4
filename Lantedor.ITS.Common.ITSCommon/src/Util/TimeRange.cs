using System;

namespace Lantedor.ITS.Common.ITSCommon.Util
{
    /// <summary>
    /// A span of time starting at DateTime and lasting TimeSpan.
    /// </summary>
    public class TimeRange
    {
        public TimeRange(DateTime dateTime, TimeSpan timeSpan)
        {
            DateTime = dateTime;
            TimeSpan = timeSpan;
        }

        public DateTime DateTime { get; }

        public TimeSpan TimeSpan { get; }
    }
}
