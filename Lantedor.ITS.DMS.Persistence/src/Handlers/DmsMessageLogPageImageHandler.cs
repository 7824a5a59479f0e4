/*
 * Stores and reads page images that belong to DMS message log entries via dapper-extensions,
 * opening a new connection per call. Images can be inserted singly, upserted as a batch in one
 * transaction, fetched by id, or listed for one message log in page order. The single-record
 * update, delete and both inherited list queries throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    /// <inheritdoc />
    public class DmsMessageLogPageImageHandler : DbHandler<DmsMessageLogPageImage>
    {
        /// <inheritdoc />
        public DmsMessageLogPageImageHandler(IDbConnectionFactory factory) : base(factory)
        {
        }

        /// <inheritdoc />
        public override int Insert(DmsMessageLogPageImage model)
        {
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Insert(model);
            }
        }

        /// <inheritdoc />
        public override bool Update(DmsMessageLogPageImage model)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override bool Update(IEnumerable<DmsMessageLogPageImage> models)
        {
            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            using (var dmsDbConnection = this.GetNewConnection())
            using (var transaction = dmsDbConnection.BeginTransaction())
            {
                try
                {
                    foreach (var image in models)
                    {
                        // A positive Id updates an existing image; any other Id inserts a new one,
                        // all under the shared transaction.
                        if (image.Id > 0)
                        {
                            dmsDbConnection.Update(image, transaction);
                        }
                        else
                        {
                            dmsDbConnection.Insert(image, transaction);
                        }
                    }

                    // Reached only when every image was written; an empty sequence commits an
                    // empty transaction and returns true.
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // One failed image undoes every write from this call before the exception
                    // propagates to the caller.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <inheritdoc />
        public override bool Update(IList<DmsMessageLogPageImage> models, Guid guid)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override IList<DmsMessageLogPageImage> GetList()
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override IList<DmsMessageLogPageImage> GetList(Guid guid)
        {
            throw new NotSupportedException();
        }

        /// <inheritdoc />
        public override DmsMessageLogPageImage Get(int id)
        {
            // Single lookup by primary key; whatever dapper-extensions returns for a missing id is
            // passed straight through.
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Get<DmsMessageLogPageImage>(id);
            }
        }

        /// <summary>
        /// Gets the DMS message log page images.
        /// </summary>
        /// <param name="id">The message log id.</param>
        /// <returns>A list of DMS message log page image.</returns>
        public IEnumerable<DmsMessageLogPageImage> GetListByMessageLogId(int id)
        {
            using (var dbConnection = GetNewConnection())
            {
                var sortedList = new List<ISort>
                {
                    Predicates.Sort<DmsMessageLogPageImage>(page => page.PageNumber, ascending: true)
                };
                // Filters on MessageLogId and orders by PageNumber ascending, so a log whose
                // images carry page numbers 3, 1, 2 comes back as 1, 2, 3; no match yields an
                // empty list, and ToList reads the rows while the connection is still open.
                return dbConnection.GetList<DmsMessageLogPageImage>(Predicates.Field<DmsMessageLogPageImage>(page => page.MessageLogId, Operator.Eq, id), sortedList)
                    .ToList();
            }
        }

        /// <inheritdoc />
        public override bool Delete(DmsMessageLogPageImage model)
        {
            throw new NotSupportedException();
        }
    }
}
