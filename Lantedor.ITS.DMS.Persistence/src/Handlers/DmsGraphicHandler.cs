namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    using DapperExtensions;
    using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
    using Models;

    /// <summary>
    /// DMS Graphic handler.
    /// </summary>
    /// <seealso cref="DbHandler{DmsGraphic}" />
    public class DmsGraphicHandler : DbHandler<DmsGraphic>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DmsGraphicHandler"/> class.
        /// </summary>
        /// <param name="factory">The factory.</param>
        public DmsGraphicHandler(IDbConnectionFactory factory)
            : base(factory)
        {
        }

        /// <summary>
        /// Insert given entity into DB.
        /// </summary>
        /// <param name="model">model to insert.</param>
        /// <returns>the result of the insert operation in the DB.</returns>
        public override int Insert(DmsGraphic model)
        {
            using (var db = GetNewConnection())
            {
                return db.Insert(model);
            }
        }

        /// <summary>
        /// Updates the given entity.
        /// </summary>
        /// <param name="model">Model to update.</param>
        /// <returns>true if Update succeded, false otherwise.</returns>
        public override bool Update(DmsGraphic model)
        {
            using (var db = GetNewConnection())
            {
                return db.Update(model);
            }
        }

        /// <summary>
        /// Updates the given entities.
        /// </summary>
        /// <param name="models">Models to update.</param>
        /// <returns>true if Update succeded, false otherwise.</returns>
        /// <exception cref="T:System.ArgumentNullException"></exception>
        public override bool Update(IEnumerable<DmsGraphic> models)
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
                        // Id above zero means update and anything else means insert, so new
                        // graphics must keep Id 0.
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
                    transaction.Rollback();
                    throw;
                }
            }
        }

        /// <summary>
        /// Replaces every graphic of the sign: all of its rows are deleted, then the given list is
        /// inserted.
        /// </summary>
        public override bool Update(IList<DmsGraphic> models, Guid guid)
        {
            if (models == null)
            {
                throw new ArgumentNullException(nameof(models));
            }

            // Matches on the sign guid only, so graphics not in the list are removed.
            var dmsEntityGuidPredicate = Predicates.Field<DmsGraphic>(e => e.DmsEntityGuid, Operator.Eq, guid);

            using (IDbConnection db = GetNewConnection())
            {
                using (var transaction = db.BeginTransaction())
                {
                    try
                    {
                        // The delete runs first and in the same transaction, so a failed insert
                        // puts the old graphics back.
                        db.Delete<DmsGraphic>(dmsEntityGuidPredicate, transaction);
                        foreach (DmsGraphic model in models)
                        {
                            // Inserts each model as given; its DmsEntityGuid is not checked
                            // against the guid argument.
                            db.Insert<DmsGraphic>(model, transaction);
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

            // Always returns true on success; failures come out as rethrown exceptions.
            return true;
        }

        /// <summary>
        /// Get List of models from the DB.
        /// </summary>
        /// <returns>list of models of type T</returns>
        public override IList<DmsGraphic> GetList()
        {
            using (var db = GetNewConnection())
            {
                return db.GetList<DmsGraphic>().ToList();
            }
        }

        public override IList<DmsGraphic> GetList(Guid guid)
        {
            var dmsEntityGuidPredicate = Predicates.Field<DmsGraphic>(e => e.DmsEntityGuid, Operator.Eq, guid);
            using (IDbConnection dataDb = GetNewConnection())
            {
                return dataDb.GetList<DmsGraphic>(dmsEntityGuidPredicate).ToList();
            }
        }

        /// <summary>
        /// Execute a fetch on the db based on the id provided.
        /// </summary>
        /// <param name="id">id to fetch on the database.</param>
        /// <returns>result of fetch.</returns>
        public override DmsGraphic Get(int id)
        {
            using (var db = GetNewConnection())
            {
                return db.Get<DmsGraphic>(id);
            }
        }

        /// <summary>
        /// Delete the database record.
        /// </summary>
        /// <param name="model">model to delete.</param>
        /// <returns>true if successfull. Flase is exception occured.</returns>
        public override bool Delete(DmsGraphic model)
        {
            using (var db = GetNewConnection())
            {
                return db.Delete(model);
            }
        }

        /// <summary>
        /// Delete Graphic usingDms Guid and graphic index.
        /// </summary>
        /// <param name="dmsGuid">Dms itsgueid.</param>
        /// <param name="graphicIndex">Graphic Index.</param>
        /// <returns>Success of operation.</returns>
        public bool Delete(Guid dmsGuid, int graphicIndex)
        {
            using (var db = GetNewConnection())
            {
                IFieldPredicate dmsEntityGuidPredicate =
                    Predicates.Field<DmsGraphic>(e => e.DmsEntityGuid, Operator.Eq, dmsGuid);
                IFieldPredicate graphicIndexPredicate =
                    Predicates.Field<DmsGraphic>(e => e.GraphicIndex, Operator.Eq, graphicIndex);
                // Both conditions must match, so only the one graphic index of that sign is
                // deleted.
                var pg = new PredicateGroup { Operator = GroupOperator.And, Predicates = new List<IPredicate>() };
                pg.Predicates.Add(dmsEntityGuidPredicate);
                pg.Predicates.Add(graphicIndexPredicate);

                return db.Delete<DmsGraphic>(pg);
            }
        }
    }
}
