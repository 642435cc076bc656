/*
 * ICommand that runs an action. With a condition, CanExecute reads the condition's value and
 * CanExecuteChanged follows the condition's ValueChanged; without one the command can always run.
 */
using System;
using System.Windows.Input;
using IxleLia.Framework.Conditions;

namespace IxleLia.Framework.UI
{
    public class ActionInvokingCommand : ICommand
    {
        private readonly Action<object> _action;
        private readonly IDynamicCondition _condition;

        /// <summary>
        /// Wraps a parameterless action and ignores whatever command parameter the caller passes.
        /// </summary>
        public ActionInvokingCommand(Action action)
            : this(parameter => action())
        {
        }

        public ActionInvokingCommand(Action<object> action)
            : this(action, null)
        {
        }

        public ActionInvokingCommand(Action action, IDynamicCondition condition)
            : this(parameter => action(), condition)
        {
        }

        public ActionInvokingCommand(Action<object> action, IDynamicCondition condition)
        {
            _action = action;
            _condition = condition;
        }

        /// <summary>
        /// Subscriptions go straight to the condition's ValueChanged, so a change of the condition
        /// is what makes bound controls query CanExecute again. Without a condition, handlers are
        /// dropped, since CanExecute never changes.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add
            {
                if (_condition != null)
                {
                    _condition.ValueChanged += value;
                }
            }
            remove
            {
                if (_condition != null)
                {
                    _condition.ValueChanged -= value;
                }
            }
        }

        public bool CanExecute(object parameter)
        {
            // The condition's Value is read on every call rather than cached, so the result is
            // always current.
            return _condition == null || _condition.Value;
        }

        public void Execute(object parameter)
        {
            // Execute does not consult the condition, so a direct call runs the action even while
            // CanExecute is false.
            _action(parameter);
        }
    }
}
