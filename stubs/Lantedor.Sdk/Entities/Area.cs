// Stand-in for the platform SDK (Lantedor.Sdk): an area, under which entities are placed.
using System;

namespace Lantedor.Sdk.Entities
{
    public class Area : Entity
    {
        public Area(string name) : base(Guid.NewGuid(), EntityType.Area)
        {
            Name = name;
        }
    }
}
