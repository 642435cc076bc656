/*
 * Factory for conditions built from a plain function. The function is evaluated on every read of
 * Value, so the condition is always current; it raises ValueChanged only when invalidated.
 * It lives in IxleLia.Framework so that code in IxleLia.Framework.* that also imports System.Windows
 * binds Condition to it rather than to System.Windows.Condition.
 */
using System;
using IxleLia.Framework.Conditions;

namespace IxleLia.Framework
{
    public static class Condition
    {
        public static IDynamicCondition FromFunction(Func<bool> function)
        {
            return new FunctionCondition(function);
        }

        private class FunctionCondition : DynamicCondition
        {
            private readonly Func<bool> _function;

            public FunctionCondition(Func<bool> function)
            {
                _function = function;
            }

            public override bool Value => _function();

            protected override bool Evaluate()
            {
                return _function();
            }
        }
    }
}
