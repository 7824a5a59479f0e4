// Stand-in for the platform SDK (Lantedor.Sdk): a user of the platform.
using System;

namespace Lantedor.Sdk.Entities
{
    public class User : Entity
    {
        public User(string name) : base(Guid.NewGuid(), EntityType.User)
        {
            Name = name;
        }
    }
}
