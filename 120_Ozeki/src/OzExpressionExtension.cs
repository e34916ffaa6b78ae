using System;
using System.Linq.Expressions;

namespace Ozeki
{
    /// <summary>
    /// Class for expression extension
    /// </summary>
    public static class OzExpressionExtension
    {
        /// <summary>
        /// Logical inversion of the specified expression
        /// </summary>
        /// <exception cref="ArgumentException">Body of baseExpr is null reference</exception>
        public static Expression<TFunc> Not<TFunc>(this Expression<TFunc> baseExpr)
        {
            var paramCollection = baseExpr.Parameters;
            // The original parameter objects are reused so the new body still binds to them.
            // Expression.Not throws if the body is neither bool nor a type with a negation
            // operator.
            return Expression.Lambda<TFunc>(Expression.Not(baseExpr.Body), paramCollection);
        }
    }
}
