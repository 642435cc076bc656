/*
 * Wraps a delegate as a command whose Execute runs it with the command parameter, optionally
 * storing a dynamic condition in the inherited Condition property.
 */
using System;
using SetupUI.Framework.Conditions;

namespace SetupUI.Framework.UI
{
    public class ActionInvokingCommand : ConditionalCommand
    {
        private readonly Action<object> _action;

        public ActionInvokingCommand(Action<object> action)
        {
            _action = action;
        }

        public ActionInvokingCommand(Action action)
        {
            // Adapts the parameterless action to the single stored delegate shape; the command
            // parameter is discarded.
            _action = parameter => action();
        }

        public ActionInvokingCommand(Action action, IDynamicCondition condition) : this(action)
        {
            Condition = condition;
        }

        public ActionInvokingCommand(Action<object> action, IDynamicCondition condition) : this(action)
        {
            Condition = condition;
        }
        public override void Execute(object parameter)
        {
            _action(parameter);
        }
    }
}
