using System;
using System.Linq.Expressions;

namespace LantaRo.Utilities
{
    public static class ExpressionUtils
    {
        /// <summary>
        /// Chains two selections into one: x => second(first(x)), written out as one expression
        /// tree, e.g. a => a.Request with r => r.Response.Id gives a => a.Request.Response.Id.
        /// </summary>
        public static Expression<Func<A, C>> Combine<A, B, C>(Expression<Func<A, B>> first, Expression<Func<B, C>> second)
        {
            var body = new ParameterReplacer(second.Parameters[0], first.Body).Visit(second.Body);
            return Expression.Lambda<Func<A, C>>(body, first.Parameters);
        }

        private class ParameterReplacer : ExpressionVisitor
        {
            private readonly ParameterExpression m_parameter;
            private readonly Expression m_replacement;

            public ParameterReplacer(ParameterExpression parameter, Expression replacement)
            {
                m_parameter = parameter;
                m_replacement = replacement;
            }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                return node == m_parameter ? m_replacement : node;
            }
        }
    }
}
