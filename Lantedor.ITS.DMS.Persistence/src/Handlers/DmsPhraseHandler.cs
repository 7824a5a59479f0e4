/*
 * Gives full create, read, update and delete access to DmsPhrase rows through dapper-extensions,
 * each operation on a fresh connection that is disposed at the end of the call. The collection
 * update saves new and existing phrases together in one transaction. Only the Guid-scoped list and
 * update overloads are unsupported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using DapperExtensions;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    public class DmsPhraseHandler : DbHandler<DmsPhrase>
    {
        public DmsPhraseHandler(IDbConnectionFactory factory) : base(factory)
        {

        }

        public override int Insert(DmsPhrase model)
        {
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Insert(model);
            }
        }

        public override bool Update(DmsPhrase model)
        {
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Update(model);
            }
        }

        public override bool Update(IEnumerable<DmsPhrase> models)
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
                    foreach (var phrase in models)
                    {
                        // An Id greater than zero is taken as an existing phrase to update; zero
                        // or below means the phrase is new and is inserted.
                        if (phrase.Id > 0)
                        {
                            dmsDbConnection.Update(phrase, transaction);
                        }
                        else
                        {
                            dmsDbConnection.Insert(phrase, transaction);
                        }
                    }

                    // Committed only after the whole loop succeeds, so either all phrases are
                    // saved or none are.
                    transaction.Commit();
                    return true;
                }
                catch (Exception)
                {
                    // Rolling back before rethrowing discards phrases already written in this
                    // call.
                    transaction.Rollback();
                    throw;
                }
            }
        }

        public override bool Update(IList<DmsPhrase> models, Guid guid)
        {
            throw new NotSupportedException();
        }

        public override IList<DmsPhrase> GetList()
        {
            using (var dbConnection = GetNewConnection())
            {
                // ToList loads all phrases into memory before the connection closes.
                return dbConnection.GetList<DmsPhrase>().ToList();
            }

        }

        public override IList<DmsPhrase> GetList(Guid guid)
        {
            throw new NotSupportedException();
        }

        public override DmsPhrase Get(int id)
        {
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Get<DmsPhrase>(id);
            }
          
        }

        public override bool Delete(DmsPhrase model)
        {
            using (var dbConnection = GetNewConnection())
            {
                return dbConnection.Delete(model);
            }
        }
    }
}
