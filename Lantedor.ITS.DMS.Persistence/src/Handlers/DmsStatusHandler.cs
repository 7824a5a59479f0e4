using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    /// <summary>
    /// CRUD handler for status
    /// </summary>
    public class DmsStatusHandler : DbHandler<DmsStatus>
    {
        /// <summary>
        /// New status handler
        /// </summary>
        /// <param name="factory">connection factory</param>
        public DmsStatusHandler(IDbConnectionFactory factory)
            : base (factory)
        {
        }

        /// <summary>
        /// Insert the status
        /// </summary>
        /// <param name="model">to be inserted</param>
        /// <returns>id after insert</returns>
        public override int Insert(DmsStatus model)
        {
            // Returns the id assigned by the insert.
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Insert(model);
            }
        }

        /// <summary>
        /// Update one status to db
        /// this method requires that the status has ID,
        /// which can be ontained from Insert method,
        /// or from status list/get one.
        /// </summary>
        /// <param name="model">status to update</param>
        /// <returns>status of the update</returns>
        public override bool Update(DmsStatus model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Update(model);
            }
        }

        /// <summary>
        /// Update a list of status to db
        /// this method requires that every status 
        /// have ID, which can be ontained from
        /// status list/get.
        /// </summary>
        /// <param name="models">status list to update</param>
        /// <returns>status of the update</returns>
        public override bool Update(IEnumerable<DmsStatus> models)
        {
            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            using (IDbConnection connection = GetNewConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {

                        foreach (var model in models)
                        {
                            // Ids above zero are updated; anything else is inserted as a new
                            // status.
                            if (model.Id > 0)
                            {
                                connection.Update(model, transaction);
                            }
                            else
                            {
                                connection.Insert(model, transaction);
                            }
                        }

                        transaction.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();
                        // Rethrown after rollback so the caller sees which row failed; no partial
                        // changes remain.
                        throw;
                    }
                }
            }
        }

        public override bool Update(IList<DmsStatus> models, Guid guid) { throw new NotSupportedException(); }

        /// <summary>
        /// Get list of all status from the DB
        /// </summary>
        /// <returns>list of status</returns>
        public override IList<DmsStatus> GetList()
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.GetList<DmsStatus>().ToList();
            }
        }

        public override IList<DmsStatus> GetList(Guid guid) { throw new NotSupportedException(); }

        /// <summary>
        /// Delete a specific status from db
        /// </summary>
        /// <param name="model">status to delete</param>
        /// <returns>status of the deletion</returns>
        public override bool Delete(DmsStatus model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Delete(model);
            }
        }

        /// <summary>
        /// Get a specific status from db
        /// </summary>
        /// <param name="id">id of the status to get</param>
        /// <returns>status: if found, else null</returns>
        public override DmsStatus Get(int id)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Get<DmsStatus>(id);
            }
        }

        /// <summary>
        /// Get a specific status from db, this method expects
        /// that a status exist with the Guid as the id.
        /// </summary>
        /// <param name="guid">id of the status to get</param>
        /// <returns>status: if found, else a new status</returns>
        public DmsStatus Get(Guid guid)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                var predicate = Predicates.Field<DmsStatus>(
                    e => e.DmsEntityGuid, Operator.Eq, guid);
                var list = connection.GetList<DmsStatus>(predicate).FirstOrDefault();
                // Never returns null: when no status matches the guid, an empty DmsStatus is
                // returned, so callers cannot tell missing from blank by null checks.
                return list ?? new DmsStatus();
            }
        }
    }
}
