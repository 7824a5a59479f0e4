/*
 * Handles the DmsSignFont table, where each font row belongs to a sign entity through
 * DmsEntityGuid and is numbered within it by DmsFontIndex. Single-row calls each open their own
 * connection with no transaction. The two batch Update overloads run inside one transaction and
 * roll back and rethrow on any error. One batch overload inserts or updates row by row. The other
 * replaces every font of one sign. Delete by Guid and index removes fonts by entity and index
 * rather than by primary key.
 */
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using System;
using System.Collections.Generic;
using System.Linq;
using DapperExtensions;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    /// <summary>
    ///     Handle SQL requests for the table DmsSignFont.
    /// </summary>
    public class DmsSignFontHandler : DbHandler<DmsSignFont>
    {
        #region Constructors

        /// <summary>
        ///     Constructor
        /// </summary>
        /// <param name="factory">A Factory reference</param>
        public DmsSignFontHandler(IDbConnectionFactory factory)
            : base(factory)
        {
        }

        #endregion

        #region Base Overrides

        public override bool Delete(DmsSignFont model)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Delete(model);
            }
        }

        public override DmsSignFont Get(int id)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Get<DmsSignFont>(id);
            }
        }

        public override IList<DmsSignFont> GetList()
        {
            using (var connection = GetNewConnection())
            {
                return connection.GetList<DmsSignFont>().ToList();
            }
        }

        /// <summary>
        /// Returns only the fonts whose DmsEntityGuid equals guid, filtered in SQL by a
        /// single-field equality predicate.
        /// </summary>
        public override IList<DmsSignFont> GetList(Guid guid)
        {
            var oIdMatch =
                Predicates.Field<DmsSignFont>(e => e.DmsEntityGuid, Operator.Eq, guid);

            using (var connection = GetNewConnection())
            {
                return connection.GetList<DmsSignFont>(oIdMatch).ToList();
            }
        }

        public override int Insert(DmsSignFont model)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Insert(model);
            }
        }

        public override bool Update(DmsSignFont model)
        {
            using (var connection = GetNewConnection())
            {
                return connection.Update(model);
            }
        }

        /// <summary>
        /// Saves each model in order within one transaction, choosing update or insert per model.
        /// </summary>
        public override bool Update(IEnumerable<DmsSignFont> models)
        {
            if (models == null)
                throw new ArgumentNullException("models");

            using (var connection = GetNewConnection())
            {
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        foreach (var model in models)
                        {
                            // A positive Id means the row already exists: Id 7 is updated, while
                            // Id 0 or -1 is inserted as a new row.
                            if (model.Id > 0)
                                connection.Update(model, transaction);
                            else
                                connection.Insert(model, transaction);
                        }

                        transaction.Commit();

                        return true;
                    }
                    catch (Exception)
                    {
                        transaction.Rollback();

                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Makes the stored fonts for guid match models exactly. It deletes every row with that
        /// DmsEntityGuid, then inserts each model. The models' own DmsEntityGuid values are written
        /// as given.
        /// </summary>
        public override bool Update(IList<DmsSignFont> models, Guid guid)
        {
            if (models == null)
                throw new ArgumentNullException("models");

            var oIdMatch =
                Predicates.Field<DmsSignFont>(e => e.DmsEntityGuid, Operator.Eq, guid);

                using (var connection = GetNewConnection())
                {
                    using (var transaction = connection.BeginTransaction())
                    {
                        try 
                        {
                            // The delete runs first, so models that keep their old Id are inserted
                            // anew rather than updated. An empty models list leaves the sign with
                            // no fonts.
                            connection.Delete<DmsSignFont>(oIdMatch, transaction);

                            foreach (var model in models) 
                            {
                                connection.Insert(model, transaction);
                            }

                            transaction.Commit();
                        } 
                        catch 
                        {
                            transaction.Rollback();

                            throw;
                        }    
                    }
                }

            // Reached only after the commit; any failure has already been rethrown, so this method
            // never returns false.
            return true;
        }

        #endregion

        /// <summary>
        /// Deletes the fonts of sign dmsGuid whose DmsFontIndex equals fontIndex, with no
        /// transaction.
        /// </summary>
        public bool Delete(Guid dmsGuid, int fontIndex)
        {
            using (var connection = GetNewConnection())
            {
                var onDmsGuid = Predicates.Field<DmsSignFont>(e => e.DmsEntityGuid, Operator.Eq, dmsGuid);
                var oFontIndex = Predicates.Field<DmsSignFont>(e => e.DmsFontIndex, Operator.Eq, fontIndex);

                // The And operator means only rows that match both the Guid and the font index are
                // deleted. For example, index 2 of another sign is kept.
                var oGroup = new PredicateGroup {Operator = GroupOperator.And, Predicates = new List<IPredicate>()};

                oGroup.Predicates.Add(onDmsGuid);
                oGroup.Predicates.Add(oFontIndex);

                return connection.Delete<DmsSignFont>(oGroup);
            }
        }
    }
}
