using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using Newtonsoft.Json;

namespace WSGSharp
{
    /// <summary>
    /// Turns a predicate body into $filter text: comparisons (eq, ne, gt, ge, lt, le) of a member
    /// of the instance with a value, joined by and/or in brackets, e.g.
    /// (Name eq 'a' or Count gt 2). Values that do not read the instance are evaluated here. With
    /// the legacy id, a member named Id is written $id.
    /// </summary>
    internal class FilterBuilder
    {
        private static readonly Dictionary<ExpressionType, string> s_operators = new Dictionary<ExpressionType, string>
        {
            { ExpressionType.AndAlso, "and" },
            { ExpressionType.OrElse, "or" },
            { ExpressionType.Equal, "eq" },
            { ExpressionType.NotEqual, "ne" },
            { ExpressionType.GreaterThan, "gt" },
            { ExpressionType.GreaterThanOrEqual, "ge" },
            { ExpressionType.LessThan, "lt" },
            { ExpressionType.LessThanOrEqual, "le" },
        };

        protected readonly Func<MemberInfo, string> m_getPrefix;
        protected readonly bool m_useLegacyWsgId;

        public FilterBuilder(Func<MemberInfo, string> getPrefix, bool useLegacyWsgId)
        {
            m_getPrefix = getPrefix;
            m_useLegacyWsgId = useLegacyWsgId;
        }

        public string Build(Expression expression)
        {
            var text = new StringBuilder();
            Build(expression, text);
            return text.ToString();
        }

        public virtual void Build(Expression expression, StringBuilder text)
        {
            string op;
            if (expression.NodeType == ExpressionType.Convert || expression.NodeType == ExpressionType.ConvertChecked)
            {
                Build(((UnaryExpression)expression).Operand, text);
            }
            else if (s_operators.TryGetValue(expression.NodeType, out op))
            {
                var binary = (BinaryExpression)expression;
                bool logical = expression.NodeType == ExpressionType.AndAlso || expression.NodeType == ExpressionType.OrElse;
                if (logical)
                    text.Append('(');
                Build(binary.Left, text);
                text.Append(' ').Append(op).Append(' ');
                Build(binary.Right, text);
                if (logical)
                    text.Append(')');
            }
            else if (IsInstanceMember(expression))
            {
                text.Append(MemberName((MemberExpression)expression, m_getPrefix, m_useLegacyWsgId));
            }
            else if (!ReadsParameter(expression))
            {
                text.Append(FormatValue(Expression.Lambda(expression).Compile().DynamicInvoke()));
            }
            else
            {
                throw new NotSupportedException("Not supported in a filter: " + expression);
            }
        }

        /// <summary>
        /// A member read straight from the lambda's parameter, e.g. x.Name.
        /// </summary>
        internal static bool IsInstanceMember(Expression expression)
        {
            var member = expression as MemberExpression;
            return member != null && member.Expression != null && member.Expression.NodeType == ExpressionType.Parameter;
        }

        internal static string MemberName(MemberExpression member, Func<MemberInfo, string> getPrefix, bool useLegacyWsgId)
        {
            return useLegacyWsgId && member.Member.Name == "Id" ? "$id" : getPrefix(member.Member);
        }

        private static bool ReadsParameter(Expression expression)
        {
            var finder = new ParameterFinder();
            finder.Visit(expression);
            return finder.Found;
        }

        private class ParameterFinder : ExpressionVisitor
        {
            public bool Found { get; private set; }

            protected override Expression VisitParameter(ParameterExpression node)
            {
                Found = true;
                return node;
            }
        }

        /// <summary>
        /// Strings, ids and dates are quoted (a quote inside is doubled, and the text is
        /// URL-escaped so that it cannot end the clause); enums are their numbers.
        /// </summary>
        private static string FormatValue(object value)
        {
            if (value == null)
                return "null";
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is Enum)
                return Convert.ToInt64(value).ToString(CultureInfo.InvariantCulture);
            if (value is DateTime || value is DateTimeOffset)
                return "'" + JsonConvert.SerializeObject(value).Trim('"') + "'";
            if (value is string || value is Guid || !(value is IFormattable))
                return "'" + Uri.EscapeDataString(value.ToString().Replace("'", "''")) + "'";
            return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
        }
    }
}
