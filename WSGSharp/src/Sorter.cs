/*
 * Builds $orderby text from a chain of ordering calls, recursing from the outermost call back to
 * the first. Each level then appends its key and direction, so keys come out in call order,
 * separated by commas.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;

namespace WSGSharp
{
    /// <summary>
    /// Turns q => q.OrderBy(x => x.A).ThenByDescending(x => x.B) into $orderby text: A asc,B desc.
    /// </summary>
    internal class Sorter : FilterBuilder
    {
        public Sorter(Func<MemberInfo, string> getPrefix, bool useLegacyWsgId)
            : base(getPrefix, useLegacyWsgId)
        {
        }

        public override void Build(Expression expression, StringBuilder text)
        {
            var call = expression as MethodCallExpression;
            if (call == null || call.Arguments.Count != 2)
                throw new NotSupportedException("Not supported in an order: " + expression);
            // The first argument is the earlier ordering of a ThenBy, or the sequence itself.
            if (call.Arguments[0] is MethodCallExpression)
            {
                // Earlier keys come first: OrderBy(A).ThenByDescending(B) writes "A asc", then
                // ",", then "B desc".
                Build(call.Arguments[0], text);
                text.Append(',');
            }
            // Queryable calls pass the key selector quoted, so it arrives wrapped in a unary node.
            var keySelector = call.Arguments[1] as LambdaExpression ?? (LambdaExpression)((UnaryExpression)call.Arguments[1]).Operand;
            // A key converted to object is wrapped in a Convert, so it is unwrapped to reach the
            // member.
            var key = keySelector.Body.NodeType == ExpressionType.Convert ? ((UnaryExpression)keySelector.Body).Operand : keySelector.Body;
            if (!FilterBuilder.IsInstanceMember(key))
                throw new NotSupportedException("Not supported in an order: " + keySelector);
            text.Append(FilterBuilder.MemberName((MemberExpression)key, m_getPrefix, m_useLegacyWsgId));
            text.Append(call.Method.Name.EndsWith("Descending") ? " desc" : " asc");
        }
    }
}
