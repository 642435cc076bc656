/*
 * Evaluates a sub-expression of a lambda (for instance the object whose property is accessed) to
 * its current value.
 */
using System.Linq.Expressions;

namespace IxleLia.Framework.Extensions
{
    public static class ExpressionExtensions
    {
        public static object EvaluateToConstant(this Expression expression)
        {
            if (expression is ConstantExpression constant)
            {
                return constant.Value;
            }

            return Expression.Lambda(expression).Compile().DynamicInvoke();
        }
    }
}
