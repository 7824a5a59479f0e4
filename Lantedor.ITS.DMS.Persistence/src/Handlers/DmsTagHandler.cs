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
    /// CRUD handler for tags
    /// </summary>
    public class DmsTagHandler : DbHandler<DmsTag>
    {
        /// <summary>
        /// Tags handler
        /// </summary>
        /// <param name="factory">connection factory</param>
        public DmsTagHandler(IDbConnectionFactory factory)
            : base (factory)
        {
        }

        /// <summary>
        /// Insert the tag
        /// </summary>
        /// <param name="model">to be inserted</param>
        /// <returns>id after insert</returns>
        public override int Insert(DmsTag model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Insert(model);
            }
        }

        /// <summary>
        /// Update one tag to db
        /// this method requires that the tag has ID,
        /// which can be ontained from Insert method,
        /// or from tag list/get one.
        /// </summary>
        /// <param name="model">tag to update</param>
        /// <returns>status of the update</returns>
        public override bool Update(DmsTag model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Update(model);
            }
        }

        /// <summary>
        /// Update a list of tag to db
        /// this method requires that every tag
        /// have ID, which can be obtained from
        /// tag list/get.
        /// </summary>
        /// <param name="models">tag list to update</param>
        /// <returns>status of the update</returns>
        public override bool Update(IEnumerable<DmsTag> models)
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
                        // The group collects one predicate per existing tag id; the last argument
                        // of Predicates.Field negates each equality, and the And group combines
                        // them.
                        var group = new PredicateGroup {Operator = GroupOperator.And, Predicates = new List<IPredicate>()};
                        // Only tags with an Id above zero contribute, so new tags never affect
                        // which rows are deleted.
                        foreach (var id in from t in models where t.Id > 0 select t.Id)
                        {
                            IFieldPredicate predicate = Predicates.Field<DmsTag>(t => t.Id, Operator.Eq, id, true);
                            group.Predicates.Add(predicate);
                        }
                        //We need to clean up the tags for DmsSignLibMsg first because there is a foreing
                        //key contraint for tags in DmsSignLibMsgTags table.  
                        connection.Delete<DmsTag>(group, transaction);
                        foreach (var model in models)
                        {
                            // Ids above zero are updated; the rest are inserted as new tags.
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
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// N/A
        /// </summary>
        public override bool Update(IList<DmsTag> models, Guid guid) { throw new NotSupportedException("Cannot update list of models based on guid"); }

        /// <summary>
        /// Get list of all tags from the DB
        /// </summary>
        /// <returns>list of tags</returns>
        public override IList<DmsTag> GetList()
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.GetList<DmsTag>().ToList();
            }
        }

        /// <summary>
        /// N/A
        /// </summary>
        public override IList<DmsTag> GetList(Guid guid) { throw new NotSupportedException("Get list of tag based on guid is not available"); }

        /// <summary>
        /// Get a specific tag from db
        /// </summary>
        /// <param name="id">id of the tag to get</param>
        /// <returns>tag: if found, else null</returns>
        public override DmsTag Get(int id)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Get<DmsTag>(id);
            }
        }

        /// <summary>
        /// Delete a specific tag from db
        /// </summary>
        /// <param name="model">tag to delete</param>
        /// <returns>status of the deletion</returns>
        public override bool Delete(DmsTag model)
        {
            using (IDbConnection connection = GetNewConnection())
            {
                return connection.Delete(model);
            }
        }
    }
}
