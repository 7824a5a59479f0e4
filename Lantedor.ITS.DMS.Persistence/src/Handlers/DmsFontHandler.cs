/*
 * Reads and writes font records through Dapper Extensions. Each call opens a fresh connection from
 * the base handler's factory and disposes it when done. Single-record insert, update, delete and
 * lookups by numeric id or by font guid work. The batch Update saves many fonts in one
 * transaction, while the guid-scoped Update and GetList(Guid) throw NotSupportedException.
 */
namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using DapperExtensions;
    using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
    using Lantedor.ITS.DMS.Persistence.Models;

    public class DmsFontHandler : DbHandler<DmsFont>
    {
        public DmsFontHandler(IDbConnectionFactory factory)
            : base(factory)
        {
        }

        public override int Insert(DmsFont model)
        {
            using (var db = GetNewConnection())
            {
                return db.Insert(model);
            }
        }

        public override bool Update(DmsFont model)
        {
            using (var db = GetNewConnection())
            {
                return db.Update(model);
            }
        }

        /// <summary>
        /// A null list throws before any connection opens. Each model with an Id above zero is
        /// updated and every other model is inserted; for example, fonts with Ids 5 and 0 give one
        /// update and one insert. The bool results of the per-row updates are ignored, so an update
        /// that matches no row does not stop the commit.
        /// </summary>
        public override bool Update(IEnumerable<DmsFont> models)
        {
            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            using (var db = GetNewConnection())
            using (var transaction = db.BeginTransaction())
            {
                try
                {
                    foreach (var model in models)
                    {
                        if (model.Id > 0)
                        {
                            db.Update(model, transaction);
                        }
                        else
                        {
                            db.Insert(model, transaction);
                        }
                    }

                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Rolls back and then rethrows, so callers get the original exception rather
                    // than false.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public override bool Update(IList<DmsFont> models, Guid guid)
        {
            throw new NotSupportedException();
        }

        public override IList<DmsFont> GetList()
        {
            using (var db = GetNewConnection())
            {
                return db.GetList<DmsFont>().ToList();
            }
        }

        public override IList<DmsFont> GetList(Guid guid)
        {
            throw new NotSupportedException();
        }

        public override bool Delete(DmsFont model)
        {
            using (var db = GetNewConnection())
            {
                return db.Delete(model);
            }
        }

        public override DmsFont Get(int id)
        {
            using (var db = GetNewConnection())
            {
                return db.Get<DmsFont>(id);
            }
        }

        public DmsFont Get(Guid guid)
        {
            using (var db = GetNewConnection())
            {
                // When several fonts match, the first one returned is used. When none match, a new
                // DmsFont with Id 0 comes back instead of null, so callers detect a miss by its
                // Id.
                return db.GetList<DmsFont>(Predicates.Field<DmsFont>(e => e.DmsFontGuid, Operator.Eq, guid)).FirstOrDefault() ?? new DmsFont();
            }
        }
    }
}
