using System.Data;
using System.Data.SqlClient;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.Sdk.Plugin;

namespace Lantedor.ITS.Common.ITSCommon.Persistence
{
    /// <summary>
    /// Opens SQL Server connections on the plug-in's own database, whose connection string the
    /// platform hands to the plug-in's DatabaseManager.
    /// </summary>
    public class DbConnectionFactory : IDbConnectionFactory
    {
        private readonly DatabaseManager _databaseManager;

        public DbConnectionFactory(DatabaseManager databaseManager)
        {
            _databaseManager = databaseManager;
        }

        public IDbConnection GetConnection()
        {
            var connection = new SqlConnection(GetConnectionString());
            try
            {
                connection.Open();
            }
            catch
            {
                connection.Dispose();
                throw;
            }
            return connection;
        }

        /// <summary>
        /// Null until the platform has handed the database on.
        /// </summary>
        public string GetConnectionString()
        {
            return _databaseManager.ConnectionString;
        }
    }
}
