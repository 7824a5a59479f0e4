// Stand-in for the platform SDK (Lantedor.Sdk): how a plug-in says it has its own database.
namespace Lantedor.Sdk.Plugin.Interfaces
{
    public interface IPluginDatabaseSupport
    {
        /// <summary>
        /// The platform hands the plug-in's database on to this manager.
        /// </summary>
        DatabaseManager DatabaseManager { get; }
    }
}
