/*
 * Contract for a data source with an id, a name, an enable switch, and a startup and shutdown
 * lifecycle.
 */
using System;

namespace Lantedor.ITS.DMS.Server.Comms.DataSources
{
    public interface IDataSource
    {
        Guid GetId();

        string GetName();

        void Enable();

        void Disable();

        bool IsEnabled();

        void Startup();

        void Shutdown();
    }
}
