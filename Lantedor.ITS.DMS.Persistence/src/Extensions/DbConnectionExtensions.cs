using System;
using System.Data;
using System.Globalization;
using System.Threading;
using Dapper;

namespace Lantedor.ITS.DMS.Persistence.Extensions
{
    public static class DbConnectionExtensions
    {
        /// <summary>
        ///     Cleanup more aggressively (i.e. "chunking" to reduce probability of Transaction Log growth).
        ///     Starting from an initial minimum age, delete in batchSize increments (with a delay).
        /// </summary>
        public static uint BatchCleanup(
            this IDbConnection connection,
            DateTime oldestDateTime,
            string tableName,
            string timestampColumn,
            int batchSize,
            int batchDelayMs)
        {
            uint totalNumOfRowsDeleted = 0;

            int numOfRowsDeletedPerBatch;
            do
            {
                numOfRowsDeletedPerBatch = connection.Execute(
                    "DELETE TOP(" + batchSize.ToString(CultureInfo.InvariantCulture) + ") FROM " + tableName +
                    " WHERE " + timestampColumn + " < '" +
                    oldestDateTime.ToString("O", CultureInfo.InvariantCulture) + "'");
                totalNumOfRowsDeleted += (uint)numOfRowsDeletedPerBatch;
                // The pause runs after every batch, including the last empty one, so each call
                // takes at least one delay.
                Thread.Sleep(batchDelayMs);
            } while (numOfRowsDeletedPerBatch > 0);

            return totalNumOfRowsDeleted;
        }
    }
}
