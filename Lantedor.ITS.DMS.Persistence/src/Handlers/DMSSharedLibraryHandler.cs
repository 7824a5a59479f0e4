/*
 * Reads and writes role library messages together with their tag links, which sit in a separate
 * DmsRoleLibraryMsgTag link table keyed by message Id and tag Id. Inserting one message or
 * replacing the whole set writes the message row first and then uses the returned Id for each tag
 * link. Both writes share one transaction, so a message and its links are committed together.
 * GetList is the read path, and the set-replacing Update also uses it to find the rows to delete.
 * The Guid-scoped overloads are not supported.
 */
using Dapper;
using DapperExtensions;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Extensions;
using Lantedor.ITS.DMS.Persistence.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    /// <summary>
    ///     Handle SQL requests for the table DmsRoleLibraryMsg.
    /// </summary>
    public class DmsSharedLibraryHandler : DbHandler<DmsRoleLibraryMsg>
    {
        public DmsSharedLibraryHandler(IDbConnectionFactory factory) : base(factory)
        {
        }

        /// <summary>
        /// Writes the message and all its tag links in one transaction, returning the new Id, or -1
        /// if any step throws.
        /// </summary>
        public override int Insert(DmsRoleLibraryMsg model)
        {
            using (var connection = GetNewConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        var id = connection.Insert(model, transaction);
                        // Links are written only when the insert gave a non-negative Id and the
                        // message carries at least one tag.
                        if (id >= 0 && model.Tags.Any())
                        {
                            foreach (var t in model.Tags)
                            {
                                connection.Execute("INSERT INTO DmsRoleLibraryMsgTag " +
                                                   "([DmsRoleLibraryMsgId], [DmsTagId]) " +
                                                   "VALUES (@MsgId,@TagId)",
                                    new {MsgId = id, TagId = t.Id}, transaction);


                            }
                        }

                        // Commit happens only after every tag link is written, so a failed link
                        // leaves neither the message nor earlier links behind.
                        transaction.Commit();

                        return id;
                    }
                    catch (Exception)
                    {
                        // The exception is swallowed here and the method falls through to return
                        // -1.
                        transaction.Rollback();
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Updates only the DmsRoleLibraryMsg row, with no transaction; its tag link rows are not
        /// changed here.
        /// </summary>
        public override bool Update(DmsRoleLibraryMsg model)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Update(model);
            }
        }

        /// <summary>
        /// Replaces the stored set with the given messages: the existing rows are deleted, then
        /// every model and its tags are inserted, all in one transaction.
        /// </summary>
        public override bool Update(IEnumerable<DmsRoleLibraryMsg> models)
        {
            if (models == null)
                throw new ArgumentNullException("models");

            // The current rows are read on a separate connection before the transaction opens, so
            // only rows that GetList returns are deleted.
            var oldMessages = GetList();

            using (var connection = GetNewConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    // Any stops at the first delete that reports false, which makes the method
                    // throw, roll back and leave the old set intact.
                    try
                    {
                        //We don't keep snapshots of roles that are not updated.
                        //We delete them all to keep only the latest snapshot.
                        if (oldMessages.Count > 0 &&
                            oldMessages.Any(oldMsg => !connection.Delete(oldMsg, transaction)))
                            throw new InvalidOperationException(
                                "Error while deleting role library message from the database.");

                        foreach (var model in models)
                        {
                            // Each model gets a new Id, so its tag links use that Id and not any
                            // Id the model held before.
                            var id = connection.Insert(model, transaction);
                            foreach (var t in model.Tags)
                            {
                                connection.Execute("INSERT INTO DmsRoleLibraryMsgTag " +
                                                   "([DmsRoleLibraryMsgId], [DmsTagId]) " +
                                                   "VALUES (@MsgId,@TagId)",
                                    new {MsgId = id, TagId = t.Id}, transaction);
                            }
                        }

                        transaction.Commit();

                        return true;
                    }
                    catch (Exception)
                    {
                        // Unlike Insert, the failure is rethrown after rollback, so callers see
                        // the exception and never get false.
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        public override bool Update(IList<DmsRoleLibraryMsg> models, Guid guid)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Left-joins each message to its tag links and tags, so a message with no tags still comes
        /// back once, and filters on LibraryMsgGuid.
        /// </summary>
        public override IList<DmsRoleLibraryMsg> GetList()
        {
            using (var connection = GetNewConnection())
            {
                var query = "SELECT * " +
                            "FROM DmsRoleLibraryMsg AS rm " +
                            "LEFT JOIN DMSRoleLibraryMsgTag AS rt " +
                            "ON rm.Id = rt.DmsRoleLibraryMsgId " +
                            "LEFT JOIN DMSTag AS dt " +
                            "ON rt.DmsTagId = dt.Id " +
                            "WHERE rm.LibraryMsgGuid != '00000000-0000-0000-0000-000000000000'";

                // The joined rows are grouped by the parent Id selector, and the tag columns go
                // into each message's Tags collection.
                return connection.QueryParentChild<DmsRoleLibraryMsg, DmsTag, int>(query, p => p.Id, p => p.Tags)
                    .ToList();
            }
        }

        public override IList<DmsRoleLibraryMsg> GetList(Guid guid)
        {
            throw new NotSupportedException();
        }

        public override DmsRoleLibraryMsg Get(int id)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Get<DmsRoleLibraryMsg>(id);
            }
        }

        public override bool Delete(DmsRoleLibraryMsg model)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Delete(model);
            }
        }
    }
}
