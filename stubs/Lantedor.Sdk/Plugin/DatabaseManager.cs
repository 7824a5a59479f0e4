// Stand-in for the platform SDK (Lantedor.Sdk): a plug-in's own database as the platform hands it
// on. No database is created here; the host gives the connection string.
namespace Lantedor.Sdk.Plugin
{
    /// <summary>
    /// A plug-in with its own database derives from this and offers it through
    /// IPluginDatabaseSupport; the platform creates the database from the plug-in's script and
    /// tells the plug-in where it is.
    /// </summary>
    public abstract class DatabaseManager
    {
        /// <summary>
        /// Null until the platform calls SetDatabaseInformation.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// Called by the platform once the plug-in's database is ready; then OnDatabaseReady.
        /// </summary>
        public void SetDatabaseInformation(string connectionString)
        {
            ConnectionString = connectionString;
            OnDatabaseReady();
        }

        /// <summary>
        /// The script the platform runs to create the plug-in's database.
        /// </summary>
        public abstract string GetSpecificCreationScript(string databaseName);

        protected virtual void OnDatabaseReady()
        {
        }
    }
}
