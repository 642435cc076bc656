using System;
using System.ComponentModel;

namespace SetupUI.Framework.Conditions
{
    /// <summary>
    /// A condition re-evaluated whenever its source raises an event. The source holds the condition
    /// only weakly, so a command kept by a view model does not keep it alive.
    /// </summary>
    public class EventDrivenDynamicCondition : IDynamicCondition
    {
        private readonly Func<bool> _condition;

        private EventDrivenDynamicCondition(Func<bool> condition)
        {
            _condition = condition;
        }

        public event EventHandler Changed;

        public bool Evaluate()
        {
            return _condition();
        }

        /// <summary>
        /// Creates a condition that reports a change each time the source raises PropertyChanged.
        /// </summary>
        public static EventDrivenDynamicCondition CreateForPropertyChanged(INotifyPropertyChanged source, Func<bool> condition)
        {
            var result = new EventDrivenDynamicCondition(condition);
            WeakEventHandler<PropertyChangedEventArgs>.Register(
                source,
                (s, h) => s.PropertyChanged += h.Invoke,
                (s, h) => s.PropertyChanged -= h.Invoke,
                result,
                (listener, sender, args) => listener.OnChanged());
            return result;
        }

        private void OnChanged()
        {
            EventHandler handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }
}
