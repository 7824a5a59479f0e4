/*
 * Turns a joined parent-child query into distinct parents with their children attached, using
 * Dapper multi-mapping: each row yields a parent and a child, and a dictionary keyed by the parent
 * key folds repeated parents into one instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Dapper;

namespace Lantedor.ITS.DMS.Persistence.Extensions
{
    public static class DapperExtension
    {
        public static IEnumerable<TParent> QueryParentChild<TParent, TChild, TParentKey>(
            this IDbConnection connection,
            string sql,
            Func<TParent, TParentKey> parentKeySelector,
            Func<TParent, IList<TChild>> childSelector,
            object param = null)
        where TParent : class
        where TChild : class
        {
            var cache = new Dictionary<TParentKey, TParent>();

            connection.Query<TParent, TChild, TParent>(
                sql,
                (parent, child) =>
                {
                    // The first row seen for a key decides which parent instance is kept; later
                    // copies from other rows are dropped.
                    if (!cache.ContainsKey(parentKeySelector(parent)))
                    {
                        cache.Add(parentKeySelector(parent), parent);
                    }

                    var cachedParent = cache[parentKeySelector(parent)];
                    var list = childSelector(cachedParent);
                    // A null child, as from a LEFT JOIN with no match, adds nothing; otherwise
                    // childSelector must return a non-null list.
                    if (child != null)
                    {
                        list.Add(child);
                    }

                    return cachedParent;
                },
                param
                );

            return cache.Values;
        }
    }
}
