using System.Data;

namespace Lantedor.ITS.Common.ITSCommon.Persistence.Contracts
{
    public interface IDbConnectionFactory
    {
        /// <summary>
        /// A new, open connection on each call; the caller disposes it. Throws when the database
        /// cannot be reached.
        /// </summary>
        IDbConnection GetConnection();

        string GetConnectionString();
    }
}
