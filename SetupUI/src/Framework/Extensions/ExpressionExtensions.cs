using System;
using System.Linq.Expressions;

namespace SetupUI.Framework.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// Gives the name of the property an expression such as () => Progress reads.
        /// </summary>
        public static string GetPropertySymbol<T>(this Expression<Func<T>> expression)
        {
            var member = expression.Body as MemberExpression;
            if (member == null)
                throw new ArgumentException("The expression must read a property.", "expression");
            return member.Member.Name;
        }
    }
}
