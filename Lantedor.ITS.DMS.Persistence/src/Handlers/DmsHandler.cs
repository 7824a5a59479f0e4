/*
 * Persists Dms records through dapper-extensions, opening a fresh connection from the base handler
 * for each call and disposing it when the call returns. Single-record insert, update, delete and
 * lookup by id map directly onto the library. A collection update upserts every record inside one
 * transaction. Lookup by entity Guid returns an empty Dms instead of null when nothing matches.
 * The Guid-based list and list update overloads throw NotSupportedException.
 */
using Dapper;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;
using Lantedor.Sdk.Diagnostics.Logging.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    public class DmsHandler : DbHandler<Models.Dms>
    {

        public DmsHandler(IDbConnectionFactory factory) : base(factory)
        {
        }

        public override int Insert(Models.Dms model)
        {
            using (var dmsDbConnection = this.GetNewConnection())
            {
                // The key returned by the dapper-extensions insert is passed back as the int
                // result.
                return dmsDbConnection.Insert(model);
            }
        }

        public override bool Update(Models.Dms model)
        {
            using (var dmsDbConnection = this.GetNewConnection())
            {
                return dmsDbConnection.Update(model);
            }
        }
    
        public override bool Update(IEnumerable<Models.Dms> models)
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
                    foreach (var dms in models)
                    {
                        // An Id above zero marks an existing row to update; zero or a negative Id
                        // inserts, so new and existing records can be saved together in one call.
                        if (dms.Id > 0)
                        {
                            dmsDbConnection.Update(dms, transaction);
                        }
                        else
                        {
                            dmsDbConnection.Insert(dms, transaction);
                        }
                    }

                    // Commit is reached only after every record succeeded; an empty collection
                    // commits nothing and still returns true.
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Any failing record rolls back the whole batch and the exception is rethrown,
                    // so records written earlier in the loop are not kept.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public override bool Update(IList<Models.Dms> models, Guid guid)
        {
            throw new NotSupportedException();
        }

        public override IList<Models.Dms> GetList()
        {
            using (var conn = this.GetNewConnection())
            {
                // ToList reads every row before the using block disposes the connection.
                return conn.GetList<Models.Dms>().ToList();
            }
        }

        public override IList<Models.Dms> GetList(Guid guid)
        {
            throw new NotSupportedException();
        }

        public override bool Delete(Models.Dms model)
        {
            using (var conn = this.GetNewConnection())
            {
                return conn.Delete(model);
            }
        }

        public override Models.Dms Get(int id)
        {
            using (var conn = this.GetNewConnection())
            {
                return conn.Get<Models.Dms>(id);
            }
        }

        public Models.Dms Get(Guid guid)
        {
            using (var conn = this.GetNewConnection())
            {
                // Only the first row whose DmsEntityGuid equals the argument is returned; with no
                // match a new default Dms comes back, so the result is never null and callers must
                // inspect its fields to detect a miss.
                return conn.GetList<Models.Dms>(Predicates.Field<Models.Dms>(t => t.DmsEntityGuid, DapperExtensions.Operator.Eq, guid)).FirstOrDefault() ?? new Models.Dms();
            }
        }
    }

}
