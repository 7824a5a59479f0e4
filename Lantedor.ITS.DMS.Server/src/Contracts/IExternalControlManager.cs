/*
 * Contract that takes configuration updates through UpdateConfiguration and is stopped with
 * Shutdown.
 */
using Lantedor.ITS.DMS.Common;

namespace Lantedor.ITS.DMS.Server.Contracts
{
    public interface IExternalControlManager
    {
        void UpdateConfiguration(PluginConfiguration config);

        void Shutdown();
    }
}
