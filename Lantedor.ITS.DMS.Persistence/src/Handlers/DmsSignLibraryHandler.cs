/*
 * Persists DMS sign library messages and their tag links with Dapper and DapperExtensions, opening
 * a fresh connection per call. Single-row calls use the extension methods directly, while
 * multi-step writes share one transaction so message rows and DmsSignLibraryMsgTag link rows
 * change together or not at all. GetList(Guid) reads messages with their tags through one joined
 * query grouped by QueryParentChild, and Update(IList, Guid) uses that result to replace every
 * message of one DMS.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Dapper;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Extensions;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    public class DmsSignLibraryHandler:DbHandler<DmsSignLibraryMsg>
    {
        public DmsSignLibraryHandler(IDbConnectionFactory factory)
            : base (factory)
        {
        }
        
        public override int Insert(DmsSignLibraryMsg model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                // Returns the key produced by the insert; the tag links in model.Tags are not
                // written here.
                return connection.Insert(model);
            }
        }

        /// <summary>
        /// Update dms sign library in db
        /// </summary>
        /// <param name="model">dms sign library</param>
        /// <returns>status of the update</returns>
        public override bool Update(DmsSignLibraryMsg model)
        {
            if (model == null)
            {
                throw new ArgumentNullException(nameof(model));
            }

            using (IDbConnection connection = GetNewConnection())
            {
                // Tag links are cleared, rewritten from model.Tags, and then the message row is
                // updated, all in one transaction. model.Tags must be non-null, and an empty list
                // leaves the message with no tags.
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        //delete the tags assigned to the library before updating it
                        connection.Execute(
                            $"DELETE FROM {nameof(DmsSignLibraryMsgTag)} WHERE [{nameof(DmsSignLibraryMsgTag.DmsSignLibraryMsgId)}] = @{nameof(DmsSignLibraryMsgTag.DmsSignLibraryMsgId)}",
                            new { DmsSignLibraryMsgId = model.Id }, transaction);

                        // Only tag.Id is written into the link row; the tag rows themselves are
                        // not changed.
                        foreach (var tag in model.Tags)
                        {
                            //add the tags selected back to the DB
                            connection.Execute(
                                $"INSERT INTO {nameof(DmsSignLibraryMsgTag)} ([{nameof(DmsSignLibraryMsgTag.DmsSignLibraryMsgId)}],[{nameof(DmsSignLibraryMsgTag.DmsTagId)}]) VALUES (@{nameof(DmsSignLibraryMsgTag.DmsSignLibraryMsgId)},@{nameof(DmsSignLibraryMsgTag.DmsTagId)})",
                                new { DmsSignLibraryMsgId = model.Id, DmsTagId = tag.Id }, transaction);
                        }

                        //update the DMS sign library to the DB
                        connection.Update(model, transaction);
                        transaction.Commit();
                        return true;
                    }
                    catch (Exception)
                    {
                        // Any failure also undoes the tag deletion, and the exception then reaches
                        // the caller.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Update a list of dms sign library to db
        /// </summary>
        /// <param name="models">list of dms sign library</param>
        /// <returns>status of update</returns>
        public override bool Update(IEnumerable<DmsSignLibraryMsg> models)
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
                            // Id > 0 marks a row that is already stored; 0 or a negative Id is
                            // inserted as new. Tags are not touched by this overload.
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
                        // Unlike Update(IList, Guid), errors are rethrown after the rollback
                        // rather than reported as false.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Replaces all stored messages of one DMS with models: the old set is read on a separate
        /// connection before the transaction starts, deleted, and then each model is inserted with
        /// its tag links.
        /// </summary>
        public override bool Update(IList<DmsSignLibraryMsg> models, Guid guid)
        {
            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            // get the existing DMS Sign Library based on guid
            var oldMsg = GetList(guid);

            using (IDbConnection connection = GetNewConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        // Any stops at the first delete that reports false, and the throw sends
                        // control to the rollback below.
                        if (oldMsg.Count > 0)
                        {
                            // mark that we have problem if we have error while deleting
                            if (oldMsg.Any(oldMsg1 => connection.Delete(oldMsg1, transaction) == false))
                            {
                                throw new InvalidOperationException("Error while deleting message from DB");
                            }
                        }

                        foreach (var model in models)
                        {

                            // The link rows below use the key returned by Insert, not model.Id.
                            var id = connection.Insert(model, transaction);

                            //insert tags with the dms sign library message
                            foreach (var tag in model.Tags)
                            {
                                //add the tags selected back to the DB
                                connection.Execute(
                                    $"INSERT INTO {nameof(DmsSignLibraryMsgTag)} ([{nameof(DmsSignLibraryMsgTag.DmsSignLibraryMsgId)}],[{nameof(DmsSignLibraryMsgTag.DmsTagId)}]) VALUES (@{nameof(DmsSignLibraryMsgTag.DmsSignLibraryMsgId)},@{nameof(DmsSignLibraryMsgTag.DmsTagId)})",
                                    new { DmsSignLibraryMsgId = id, DmsTagId = tag.Id }, transaction);
                            }
                        }

                        transaction.Commit();
                    }
                    catch (Exception)
                    {
                        // Failures are not rethrown here: the whole replacement is rolled back and
                        // the caller sees only false.
                        transaction.Rollback();
                        return false;
                    }
                }
            }

            return true;
        }

        public override bool Delete(DmsSignLibraryMsg model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                // Returns the bool from DapperExtensions Delete; link rows in DmsSignLibraryMsgTag
                // are not removed by this call.
                return connection.Delete(model);
            }
        }

        public override DmsSignLibraryMsg Get(int id)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Get<DmsSignLibraryMsg>(id);
            }
        }

        public DmsSignLibraryMsg Get(Guid msgGuid)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                // Matches on DmsSignLibraryMsgGuid and returns the first match or null; Tags are
                // not loaded by this query.
                var predicate = Predicates.Field<DmsSignLibraryMsg>(
                    e => e.DmsSignLibraryMsgGuid, Operator.Eq, msgGuid);
                return connection.GetList<DmsSignLibraryMsg>(predicate).FirstOrDefault();
            }
        }

        public override IList<DmsSignLibraryMsg> GetList()
        {
            using (var connection = GetNewConnection())
            {
                // Plain row read, so Tags on the returned messages are not filled.
                return connection.GetList<DmsSignLibraryMsg>().ToList();
            }
        }

        public override IList<DmsSignLibraryMsg> GetList(Guid guid)
        {
            using (var connection = GetNewConnection())
            {
                // The LEFT JOINs keep messages that have no tags. Each tag adds one row that
                // repeats the message columns, and QueryParentChild folds those rows back into one
                // message keyed by Id.
                string sLibnMsgWhereQry = @"SELECT * FROM DMSSignLibraryMsg LEFT JOIN DMSSignLibraryMsgTag ON DMSSignLibraryMsg.ID = DMSSignLibraryMsgTag.DmsSignLibraryMsgId LEFT JOIN DMSTag ON DMSSignLibraryMsgTag.DmsTagId = DMSTag.ID " +
                                            $"WHERE DMSSignLibraryMsg.DmsGuid = '{guid}'";
                // Tags must be non-null on each message Dapper creates, since QueryParentChild
                // adds joined tags to the list this selector returns.
                return connection.QueryParentChild<DmsSignLibraryMsg, DmsTag, int>(sLibnMsgWhereQry, p => p.Id, p => p.Tags).ToList();
            }
        }               
    }
}
