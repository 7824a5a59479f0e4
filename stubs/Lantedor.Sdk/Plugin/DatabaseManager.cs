// Stand-in for the platform SDK (Lantedor.Sdk): a plug-in's own database as the platform hands
// it on. No database is created here; the host gives the connection string.
namespace Lantedor.Sdk.Plugin
{
    /// <summary>
    /// A plug-in with its own database derives from this and offers it through
    /// IPluginDatabaseSupport; the platform tells it where the database is.
    /// </summary>
    public abstract class DatabaseManager
    {
        /// <summary>
        /// Null until the platform calls SetDatabaseInformation.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Called by the platform once the plug-in's database is ready.
        /// </summary>
        public void SetDatabaseInformation(string connectionString)
        {
            ConnectionString = connectionString;
        }
    }
}
