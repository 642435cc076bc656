using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Windows.Input;
using SetupUI.Framework.Conditions;
using SetupUI.Framework.Extensions;

namespace SetupUI.Framework.UI
{
    public class CommandHolder
    {
        private Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action executeCommandAction)
        {
            return GetOrCreateCommand(commandNameExpression, executeCommandAction, new TrueCondition());
        }

        /// <summary>
        /// Create a new ICommand if one does not exist in the CommandHolder by the given commandName,
        /// returns the ICommand if it exists.
        /// </summary>
        /// <param name="commandNameExpression">An expression whose property symbol is used as the commandName.</param>
        /// <param name="executeCommandAction">The commands action.</param>
        /// <param name="condition">The condition used to determine so the command can execute.</param>
        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action<object> executeCommandAction, IDynamicCondition condition = null)
        {
            string commandName = commandNameExpression.GetPropertySymbol();
            return GetOrCreateCommand<T>(executeCommandAction, condition, commandName);
        }

        public ICommand GetOrCreateCommand(Action executeCommandAction, IDynamicCondition condition, string commandName = "")
        {
            if (!_commands.ContainsKey(commandName))
            {
                ActionInvokingCommand command = new ActionInvokingCommand(executeCommandAction, condition);
                _commands.Add(commandName, command);
            }
            return _commands[commandName];
        }

        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action executeCommandAction, IDynamicCondition condition)
        {
            string commandName = commandNameExpression.GetPropertySymbol();
            return GetOrCreateCommand(executeCommandAction, condition, commandName);
        }

        /// <summary>
        /// Create a new ICommand if one does not exist in the CommandHolder by the given commandName,
        /// returns the ICommand if it exists.
        /// </summary>
        /// <param name="commandName">The commands name.</param>
        /// <param name="executeCommandAction">The commands action.</param>
        /// <param name="condition">The condition used to determine so the command can execute.</param>
        public ICommand GetOrCreateCommand<T>(Action<object> executeCommandAction, IDynamicCondition condition, string commandName = "")
        {
            condition = condition ?? new TrueCondition();

            if (commandName.IsNullOrEmpty())
                return new ActionInvokingCommand(executeCommandAction, condition);

            if (!_commands.ContainsKey(commandName))
            {
                ActionInvokingCommand command = new ActionInvokingCommand(executeCommandAction, condition);
                _commands.Add(commandName, command);
            }
            return _commands[commandName];
        }

        private void EnsureCommandName(string commandName)
        {
            if (commandName.IsNullOrEmpty())
                throw new ArgumentNullException("commandName must not be null or empty.");
        }
    }
}
