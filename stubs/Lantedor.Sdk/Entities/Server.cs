// Stand-in for the platform SDK (Lantedor.Sdk): a server of the platform, where roles run.
using System;

namespace Lantedor.Sdk.Entities
{
    /// <summary>
    /// Its Name is the machine's host name.
    /// </summary>
    public class Server : Entity
    {
        public Server(string name) : base(Guid.NewGuid(), EntityType.Server)
        {
            Name = name;
        }
    }
}
