// Replaces the DapperExtensions library (not served by NuGet): the predicates and sorts that the
// DMS persistence builds; ConnectionExtensions turns them into SQL Server WHERE and ORDER BY text.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace DapperExtensions
{
    /// <summary>
    /// Comparison of a field predicate.
    /// </summary>
    public enum Operator
    {
        Eq,
        Lt,
        Le,
        Ge,
        Like
    }

    /// <summary>
    /// How the predicates of a group are joined.
    /// </summary>
    public enum GroupOperator
    {
        And,
        Or
    }

    /// <summary>
    /// A condition of a WHERE clause.
    /// </summary>
    public interface IPredicate
    {
    }

    /// <summary>
    /// A condition comparing one column with one value.
    /// </summary>
    public interface IFieldPredicate : IPredicate
    {
    }

    /// <summary>
    /// One column of an ORDER BY clause.
    /// </summary>
    public interface ISort
    {
    }

    /// <summary>
    /// Predicates joined by AND or OR; an empty AND group holds for every row, an empty OR group
    /// for none.
    /// </summary>
    public class PredicateGroup : IPredicate
    {
        public GroupOperator Operator { get; set; }

        public IList<IPredicate> Predicates { get; set; }
    }

    /// <summary>
    /// Builds predicates and sorts on the properties of a model, a property naming its column.
    /// </summary>
    public static class Predicates
    {
        public static IFieldPredicate Field<T>(Expression<Func<T, object>> expression, Operator op, object value, bool not = false)
            where T : class
        {
            return new FieldPredicate { PropertyName = PropertyName(expression), Operator = op, Value = value, Not = not };
        }

        public static ISort Sort<T>(Expression<Func<T, object>> expression, bool ascending = true)
            where T : class
        {
            return new Sort { PropertyName = PropertyName(expression), Ascending = ascending };
        }

        /// <summary>
        /// Name of the property in x => x.Property; value types arrive boxed in a Convert node.
        /// </summary>
        internal static string PropertyName(LambdaExpression expression)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            return ((MemberExpression)body).Member.Name;
        }
    }

    internal sealed class FieldPredicate : IFieldPredicate
    {
        public string PropertyName { get; set; }

        public Operator Operator { get; set; }

        public object Value { get; set; }

        public bool Not { get; set; }
    }

    internal sealed class Sort : ISort
    {
        public string PropertyName { get; set; }

        public bool Ascending { get; set; }
    }
}
