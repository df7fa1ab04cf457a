using System;
using System.Linq.Expressions;

namespace Aspen.Extensions
{
    /// <summary>
    /// Reads member names from expressions over <typeparamref name="T" />.
    /// </summary>
    /// <typeparam name="T">The parameter type of the expressions.</typeparam>
    public static class TypeExtensions<T>
    {
        /// <summary>
        /// Gets the name of the member the expression's body reads, e.g. "Name" for x => Name.
        /// </summary>
        /// <typeparam name="TProperty">The type of the property.</typeparam>
        /// <param name="expression">The expression.</param>
        /// <returns>The member name.</returns>
        public static string GetProperty<TProperty>(Expression<Func<T, TProperty>> expression)
        {
            var body = expression.Body;
            if (body.NodeType == ExpressionType.Convert)
            {
                body = ((UnaryExpression)body).Operand;
            }

            return ((MemberExpression)body).Member.Name;
        }
    }
}
