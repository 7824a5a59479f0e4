using System.Data;
using Lantedor.ITS.Common.ITSCommon.Persistence.Contracts;
using Lantedor.ITS.DMS.Persistence.Models;

namespace Lantedor.ITS.DMS.Persistence.Handlers
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Base for handlers; each call opens its own connection from the factory, and the caller must
    /// dispose it.
    /// </summary>
    public abstract class DbHandler<T> where T : DbModel
    {
        /// <summary>
        /// Set once in the constructor; every handler operation gets its connections from it.
        /// </summary>
        private readonly IDbConnectionFactory m_factory;

        /// <summary>
        /// Insert given entity into DB.
        /// </summary>
        /// <param name="model">model to insert.</param>
        /// <returns>the result of the insert operation in the DB.</returns>
        public abstract int Insert(T model);

        /// <summary>
        /// Updates the given entity.
        /// </summary>
        /// <param name="model">Model to update.</param>
        /// <returns>true if Update succeded, false otherwise.</returns>
        public abstract bool Update(T model);

        /// <summary>
        /// Updates the given entities.
        /// </summary>
        /// <param name="models">Models to update.</param>
        /// <returns>true if Update succeded, false otherwise.</returns>
        public abstract bool Update(IEnumerable<T> models);

        /// <summary>
        /// Updates the given entities for a given guid (remove the one for a given guid not in the passed list).
        /// </summary>
        /// <param name="models">Models to update.</param>
        /// <param name="guid">Guid of the Dms to update.</param>
        /// <returns>true if Update succeded, false otherwise.</returns>
        public abstract bool Update(IList<T> models, Guid guid);

        /// <summary>
        /// Get List of models from the DB.
        /// </summary>
        /// <returns>list of models of type T</returns>
        public abstract IList<T> GetList();

        /// <summary>
        /// Get List of models from the DB associated to a specific Dms guid
        /// </summary>
        /// <param name="guid">Guid of the Dms to retrieve data for</param>
        /// <returns>list of models of type T</returns>
        public abstract IList<T> GetList(Guid guid);

        /// <summary>
        /// Execute a fetch on the db based on the id provided.
        /// </summary>
        /// <param name="id">id to fetch on the database.</param>
        /// <returns>result of fetch.</returns>
        public abstract T Get(int id);

        /// <summary>
        /// Delete the database record.
        /// </summary>
        /// <param name="model">model to delete.</param>
        /// <returns>true if successfull. Flase is exception occured.</returns>
        public abstract bool Delete(T model);

        /// <summary>
        /// Returns a new connection on each call; callers wrap it in using.
        /// </summary>
        public IDbConnection GetNewConnection()
        {
            return this.m_factory.GetConnection();
        }

        protected DbHandler(IDbConnectionFactory factory)
        {
            m_factory = factory;
        }
    }
}
