// Stand-in for the platform SDK (Lantedor.Sdk): a schedule, picked by its name and guid.
using System;

namespace Lantedor.Sdk.Entities
{
    public class Schedule : Entity
    {
        public Schedule(string name) : base(Guid.NewGuid(), EntityType.Schedule)
        {
            Name = name;
        }
    }
}
