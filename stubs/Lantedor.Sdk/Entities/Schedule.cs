// Stand-in for the platform SDK (Lantedor.Sdk): a schedule of daily time windows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.Sdk.Entities
{
    public class Schedule : Entity
    {
        public Schedule(string name) : base(Guid.NewGuid(), EntityType.Schedule)
        {
            Name = name;
        }

        /// <summary>
        /// Each window from its start to its end time of day; a window that ends before it starts
        /// runs over midnight.
        /// </summary>
        public IList<Tuple<TimeSpan, TimeSpan>> DailyWindows { get; } = new List<Tuple<TimeSpan, TimeSpan>>();

        public bool IsTimeCovered(DateTime dateTime)
        {
            var time = dateTime.TimeOfDay;
            return DailyWindows.Any(w => w.Item1 <= w.Item2
                ? time >= w.Item1 && time < w.Item2
                : time >= w.Item1 || time < w.Item2);
        }
    }
}
