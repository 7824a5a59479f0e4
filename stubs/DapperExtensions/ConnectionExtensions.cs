// Replaces the DapperExtensions library (not served by NuGet): CRUD on a model's table through
// Dapper, in SQL Server's dialect. Table = class name, column = mapped property, key = the identity
// column Id; every value is passed as a parameter.
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Dapper;
using DapperExtensions.Mapper;

namespace DapperExtensions
{
    public static class ConnectionExtensions
    {
        private const string Key = "Id";

        /// <summary>
        /// The row with this Id, or null.
        /// </summary>
        public static T Get<T>(this IDbConnection connection, object id, IDbTransaction transaction = null)
            where T : class
        {
            var parameters = new DynamicParameters();
            AddParameter(parameters, Key, id);
            return connection.Query<T>($"{Select(typeof(T))} WHERE [{Key}] = @{Key}", parameters, transaction).SingleOrDefault();
        }

        /// <summary>
        /// Inserts every mapped column but the key and returns the identity SQL Server gave the row.
        /// </summary>
        public static int Insert<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
            where T : class
        {
            var map = ClassMappers.Get(typeof(T));
            var columns = map.Columns.Where(c => c.Name != Key).ToList();
            var sql = $"INSERT INTO [{map.TableName}] ({string.Join(", ", columns.Select(c => $"[{c.Name}]"))}) " +
                      $"VALUES ({string.Join(", ", columns.Select(c => "@" + c.Name))}); " +
                      "SELECT CAST(SCOPE_IDENTITY() AS int)";
            return connection.ExecuteScalar<int>(sql, EntityParameters(entity, columns), transaction);
        }

        /// <summary>
        /// Writes every mapped column of the row with the entity's Id; false when no row has it.
        /// </summary>
        public static bool Update<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
            where T : class
        {
            var map = ClassMappers.Get(typeof(T));
            var columns = map.Columns.ToList();
            var sql = $"UPDATE [{map.TableName}] SET " +
                      string.Join(", ", columns.Where(c => c.Name != Key).Select(c => $"[{c.Name}] = @{c.Name}")) +
                      $" WHERE [{Key}] = @{Key}";
            return connection.Execute(sql, EntityParameters(entity, columns), transaction) > 0;
        }

        /// <summary>
        /// Deletes the row with the entity's Id; false when no row has it.
        /// </summary>
        public static bool Delete<T>(this IDbConnection connection, T entity, IDbTransaction transaction = null)
            where T : class
        {
            var map = ClassMappers.Get(typeof(T));
            var parameters = EntityParameters(entity, map.Columns.Where(c => c.Name == Key));
            return connection.Execute($"DELETE FROM [{map.TableName}] WHERE [{Key}] = @{Key}", parameters, transaction) > 0;
        }

        /// <summary>
        /// Deletes the rows matching the predicate; false when no row matches.
        /// </summary>
        public static bool Delete<T>(this IDbConnection connection, object predicate, IDbTransaction transaction = null)
            where T : class
        {
            var parameters = new DynamicParameters();
            return connection.Execute($"DELETE FROM [{ClassMappers.Get(typeof(T)).TableName}]{Where(predicate, parameters)}", parameters, transaction) > 0;
        }

        /// <summary>
        /// The rows matching the predicate (all rows when null), in the order of the sorts.
        /// </summary>
        public static IEnumerable<T> GetList<T>(this IDbConnection connection, object predicate = null, IList<ISort> sort = null, IDbTransaction transaction = null)
            where T : class
        {
            var parameters = new DynamicParameters();
            var sql = Select(typeof(T)) + Where(predicate, parameters);
            if (sort != null && sort.Count > 0)
            {
                sql += OrderBy(sort);
            }

            return connection.Query<T>(sql, parameters, transaction);
        }

        /// <summary>
        /// One page of the rows matching the predicate; page counts from 0, so page 2 of 50 skips
        /// 100 rows. Without sorts the rows are ordered by Id.
        /// </summary>
        public static IEnumerable<T> GetPage<T>(this IDbConnection connection, object predicate, IList<ISort> sort, int page, int resultsPerPage, IDbTransaction transaction = null)
            where T : class
        {
            var parameters = new DynamicParameters();
            AddParameter(parameters, "Offset", page * resultsPerPage);
            AddParameter(parameters, "PageSize", resultsPerPage);
            var sql = Select(typeof(T)) + Where(predicate, parameters) +
                      (sort != null && sort.Count > 0 ? OrderBy(sort) : $" ORDER BY [{Key}]") +
                      " OFFSET @Offset ROWS FETCH NEXT @PageSize ROWS ONLY";
            return connection.Query<T>(sql, parameters, transaction);
        }

        private static string Select(Type modelType)
        {
            var map = ClassMappers.Get(modelType);
            return $"SELECT {string.Join(", ", map.Columns.Select(c => $"[{c.Name}]"))} FROM [{map.TableName}]";
        }

        private static string Where(object predicate, DynamicParameters parameters)
        {
            return predicate == null ? string.Empty : " WHERE " + PredicateSql((IPredicate)predicate, parameters);
        }

        private static string OrderBy(IEnumerable<ISort> sort)
        {
            return " ORDER BY " + string.Join(", ", sort.Cast<Sort>().Select(s => $"[{s.PropertyName}] {(s.Ascending ? "ASC" : "DESC")}"));
        }

        private static string PredicateSql(IPredicate predicate, DynamicParameters parameters)
        {
            if (predicate is PredicateGroup group)
            {
                var parts = (group.Predicates ?? new List<IPredicate>()).Select(p => PredicateSql(p, parameters)).ToList();
                if (parts.Count == 0)
                {
                    return group.Operator == GroupOperator.And ? "(1=1)" : "(1=0)";
                }

                return "(" + string.Join(group.Operator == GroupOperator.And ? " AND " : " OR ", parts) + ")";
            }

            var field = (FieldPredicate)predicate;
            var name = "p" + parameters.ParameterNames.Count();
            AddParameter(parameters, name, field.Value);
            var comparison = $"[{field.PropertyName}] {Comparison(field.Operator)} @{name}";
            return field.Not ? $"(NOT {comparison})" : $"({comparison})";
        }

        private static string Comparison(Operator op)
        {
            switch (op)
            {
                case Operator.Eq:
                    return "=";
                case Operator.Lt:
                    return "<";
                case Operator.Le:
                    return "<=";
                case Operator.Ge:
                    return ">=";
                case Operator.Like:
                    return "LIKE";
                default:
                    throw new NotSupportedException(op.ToString());
            }
        }

        private static DynamicParameters EntityParameters(object entity, IEnumerable<System.Reflection.PropertyInfo> columns)
        {
            var parameters = new DynamicParameters();
            foreach (var column in columns)
            {
                AddParameter(parameters, column.Name, column.GetValue(entity));
            }

            return parameters;
        }

        /// <summary>
        /// Dates go as datetime2, so that DateTime.MinValue and full precision fit the columns.
        /// </summary>
        private static void AddParameter(DynamicParameters parameters, string name, object value)
        {
            parameters.Add(name, value, value is DateTime ? DbType.DateTime2 : (DbType?)null);
        }
    }
}
