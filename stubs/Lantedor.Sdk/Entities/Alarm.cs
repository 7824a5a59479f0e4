// Stand-in for the platform SDK (Lantedor.Sdk): an alarm and who receives it.
using System;
using System.Collections.Generic;

namespace Lantedor.Sdk.Entities
{
    public class Alarm : Entity
    {
        internal Alarm(string name) : base(Guid.NewGuid(), EntityType.Alarm)
        {
            Name = name;
        }

        /// <summary>
        /// How long after it fires the alarm can fire again.
        /// </summary>
        public TimeSpan ReactivationThreshold
        {
            get => GetValue<TimeSpan>(nameof(ReactivationThreshold));
            set => SetValue(nameof(ReactivationThreshold), value);
        }

        public State RunningState
        {
            get => GetValue<State>(nameof(RunningState));
            set => SetValue(nameof(RunningState), value);
        }

        /// <summary>
        /// Each recipient (user or user group) with the delay before it receives the alarm.
        /// </summary>
        public IDictionary<Guid, TimeSpan> Recipients { get; } = new Dictionary<Guid, TimeSpan>();
    }
}
