/*
 * Reads the name of the property a lambda refers to, such as () => Title or d => d.Position, so
 * that change notifications and command names follow renames of the property.
 */
using System;
using System.Linq.Expressions;

namespace IxleLia.Framework.Extensions
{
    public static class SymbolExtensions
    {
        public static string GetPropertySymbol<T>(this Expression<Func<T>> expression)
        {
            return GetMemberName(expression.Body);
        }

        public static string GetPropertySymbol<TSource, TProperty>(this Expression<Func<TSource, TProperty>> expression)
        {
            return GetMemberName(expression.Body);
        }

        private static string GetMemberName(Expression body)
        {
            // A value-type property returned as object arrives wrapped in a conversion.
            if (body is UnaryExpression unary && unary.NodeType == ExpressionType.Convert)
            {
                body = unary.Operand;
            }

            if (body is MemberExpression member)
            {
                return member.Member.Name;
            }

            throw new ArgumentException("The expression must refer to a property, as in () => Property.", nameof(body));
        }
    }
}
