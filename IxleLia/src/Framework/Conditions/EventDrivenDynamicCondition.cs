/*
 * A condition computed by a function and re-evaluated whenever a given event fires, for instance
 * any PropertyChanged of a view model.
 */
using System;
using System.ComponentModel;

namespace IxleLia.Framework.Conditions
{
    public class EventDrivenDynamicCondition : DynamicCondition
    {
        private readonly Func<bool> _function;

        public EventDrivenDynamicCondition(Func<bool> function)
        {
            _function = function;
        }

        /// <summary>
        /// The condition is invalidated by every PropertyChanged of the source, whatever the
        /// property, since the function may read any of them.
        /// </summary>
        public static EventDrivenDynamicCondition CreateForPropertyChanged(INotifyPropertyChanged source, Func<bool> function)
        {
            var condition = new EventDrivenDynamicCondition(function);
            source.PropertyChanged += (sender, e) => condition.InvalidateValue();
            return condition;
        }

        protected override bool Evaluate()
        {
            return _function();
        }
    }
}
