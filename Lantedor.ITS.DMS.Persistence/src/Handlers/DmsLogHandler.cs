/*
 * Writes and queries DMS message log rows with dapper-extensions, each call on its own connection
 * from the base handler. Logs can be inserted one at a time, purged by age, and read back as a
 * filtered page in time order built from a message-history report filter. The inherited update,
 * single delete, get-by-id and unfiltered list operations throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Data;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Common.Reports;
using Lantedor.ITS.DMS.Persistence.Models;
using System.Globalization;
using System.Linq;
using Dapper;
using Lantedor.ITS.DMS.Persistence.Extensions;
using Lantedor.Sdk.Diagnostics.Logging.Core;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    /// <inheritdoc />
    public class DmsLogHandler : DbHandler<DmsMessageLog>
    {
        /// <summary>
        /// Class logger, used here to record how many rows the batched cleanup removed.
        /// </summary>
        private readonly Logger _logger = Logger.CreateClassLogger(typeof(DmsLogHandler));

        /// <inheritdoc />
        public DmsLogHandler(IDbConnectionFactory factory) : base(factory)
        {
        }

        /// <inheritdoc />
        public override int Insert(DmsMessageLog model)
        {
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Insert(model);
            }
        }

        /// <inheritdoc />
        public override bool Update(DmsMessageLog model)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override bool Update(IEnumerable<DmsMessageLog> models)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override bool Update(IList<DmsMessageLog> models, Guid guid)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override DmsMessageLog Get(int id)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override bool Delete(DmsMessageLog model)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Delete Logs in batches
        /// </summary>
        /// <param name="thresholdDateTime">The threshold Date/Time.</param>
        /// <param name="batchSize">Amount of rows to delete in a batch.</param>
        /// <param name="batchDelayMs">Number of Milliseconds to wait between batches.</param>
        public bool Delete(DateTime thresholdDateTime, int batchSize, int batchDelayMs)
        {
            // Both cleanup passes below run on this one connection.
            using (var conn = this.GetNewConnection())
            {
                // We can't use dapper-extensions to batch on a large number of rows
                var numberOfRowsCleaned = conn.BatchCleanup(thresholdDateTime, "dbo.DmsMessageLog", "Timestamp",
                    batchSize, batchDelayMs);
                _logger.TraceInformation($"Successfully cleaned {numberOfRowsCleaned} rows older than {thresholdDateTime}.");

                // After the batched cleanup, a dapper-extensions delete removes rows whose
                // Timestamp is strictly earlier than the threshold; its bool, not the cleanup
                // count, is what the method returns.
                return conn.Delete<DmsMessageLog>(Predicates.Field<DmsMessageLog>(x => x.Timestamp, Operator.Lt, thresholdDateTime));
            }
        }

        /// <inheritdoc />
        public override IList<DmsMessageLog> GetList(Guid guid)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override IList<DmsMessageLog> GetList()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Gets a list with log references matches the defined search parameter bound.
        /// </summary>
        /// <param name="dataFilter">The Argument that define the search bound</param>
        /// <returns>A list with log that reference matches the define search parameter bound</returns>
        public IList<DmsMessageLog> GetList(MsgHistReportFilter dataFilter)
        {
            // A null filter is rejected before any connection is opened.
            if (dataFilter == null)
            {
                throw new ArgumentNullException(nameof(dataFilter));
            }

            using (var conn = this.GetNewConnection())
            {
                //Create the predicate list, that contain the constraint that must be respect
                var andPredicates = new PredicateGroup { Operator = GroupOperator.And, Predicates = new List<IPredicate>() };
                // The OR group collects one equality test per entity Guid, so a log matches if it
                // belongs to any of the requested DMS; the group is then nested inside the AND
                // group.
                var orPredicates = new PredicateGroup { Operator = GroupOperator.Or, Predicates = new List<IPredicate>() };

                foreach (var guid in dataFilter.EntityGuids)
                {
                    orPredicates.Predicates.Add(Predicates.Field<DmsMessageLog>(log => log.DmsGuid, Operator.Eq, guid));
                }

                andPredicates.Predicates.Add(orPredicates);
                // Both time bounds are inclusive. Example: Guids {A, B} with bounds S and E give
                // (DmsGuid = A OR DmsGuid = B) AND Timestamp >= S AND Timestamp <= E.
                andPredicates.Predicates.Add(Predicates.Field<DmsMessageLog>(log => log.Timestamp, Operator.Ge, dataFilter.StartDateTime()));
                andPredicates.Predicates.Add(Predicates.Field<DmsMessageLog>(log => log.Timestamp, Operator.Le, dataFilter.EndDateTime()));

                if (dataFilter.UseMsgSearch)
                {
                    // The search text is lowercased with the current culture and wrapped in %
                    // wildcards so it can match anywhere in MessageMulti; a search of "Lane"
                    // becomes the pattern %lane%.
                    andPredicates.Predicates.Add(Predicates.Field<DmsMessageLog>(log => log.MessageMulti, Operator.Like, $"%{dataFilter.MsgSearch.ToLower(CultureInfo.CurrentCulture)}%"));
                }

                // Sorting by ascending Timestamp makes the pages follow time order, oldest message
                // first.
                var sortedList = new List<ISort>
                {
                    Predicates.Sort<DmsMessageLog>(log => log.Timestamp, ascending: true)
                };

                // Page and PageSize come straight from the filter; ToList reads the page before
                // the connection is disposed.
                return conn.GetPage<DmsMessageLog>
                        (predicate: andPredicates, sort: sortedList, page: dataFilter.Page, resultsPerPage: dataFilter.PageSize)
                    .ToList();
            }
        }
    }
}
