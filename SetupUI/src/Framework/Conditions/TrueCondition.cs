/*
 * Always evaluates true; Changed keeps no handlers, as the value never changes.
 */
using System;

namespace SetupUI.Framework.Conditions
{
    public class TrueCondition : IDynamicCondition
    {
        public bool Evaluate()
        {
            return true;
        }

        public event EventHandler Changed
        {
            add { }
            remove { }
        }
    }
}
