/*
 * Stores the category filter rows that belong to one sign, identified by its entity guid, through
 * Dapper Extensions on connections from the base handler's factory. Only GetList(Guid) and
 * Update(IList, Guid) do work; every other member throws NotSupportedException. GetList(Guid)
 * reads the rows for a guid. Update(IList, Guid) replaces that whole set: it reads the current
 * rows through GetList(Guid), then deletes them and inserts the new ones inside one transaction on
 * a second connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    using DapperExtensions;

    public class DmsCategoryFilterHandler : DbHandler<DmsCategoryFilter>
    {
        public DmsCategoryFilterHandler(IDbConnectionFactory factory) : base(factory)
        {
        }

        public override int Insert(DmsCategoryFilter model)
        {
            throw new NotSupportedException();
        }

        public override IList<DmsCategoryFilter> GetList()
        {
            throw new NotSupportedException();
        }

        public override IList<DmsCategoryFilter> GetList(Guid guid)
        {
            using (var db = GetNewConnection())
            {
                return db.GetList<DmsCategoryFilter>(Predicates.Field<DmsCategoryFilter>(f => f.DmsEntityGuid,
                    Operator.Eq, guid)).ToList();
            }
        }

        public override DmsCategoryFilter Get(int id)
        {
            throw new NotSupportedException();
        }

        public override bool Delete(DmsCategoryFilter model)
        {
            throw new NotSupportedException();
        }

        public override bool Update(DmsCategoryFilter model)
        {
            throw new NotSupportedException();
        }

        public override bool Update(IEnumerable<DmsCategoryFilter> models)
        {
            throw new NotSupportedException();
        }

        public override bool Update(IList<DmsCategoryFilter> models, Guid guid)
        {
            // Reads the current rows for the guid on its own connection, outside the transaction
            // opened below. These are the rows that get deleted.
            var oldMessages = GetList(guid);
            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            using (var connection = GetNewConnection())
            using (var transaction = connection.BeginTransaction())
            {
                try
                {
                    // Any stops at the first delete that returns false. That throws, and the catch
                    // then rolls back. The Count check only skips the Any call when there are no
                    // old rows.
                    if (oldMessages.Count > 0 && oldMessages.Any(oldMsg => !connection.Delete(oldMsg, transaction)))
                    {
                        throw new InvalidOperationException("Error while deleting message from DB");
                    }

                    // An empty models list deletes every old row and inserts none, so the guid is
                    // left with no filters.
                    foreach (var message in models)
                    {
                        // An insert result of zero or less counts as a failure and throws. The
                        // rollback then undoes the deletes as well.
                        if (connection.Insert(message, transaction) <= 0)
                        {
                            throw new InvalidOperationException();
                        }
                    }

                    transaction.Commit();
                }
                catch (Exception)
                {
                    // Every exception, including the ones thrown above, ends here and is reported
                    // as false rather than rethrown. The rollback undoes deletes and inserts
                    // already made in this transaction.
                    transaction.Rollback();
                    return false;
                }
            }

            return true;
        }
    }
}
