/*
 * Creates each command of a view model once and hands out the same instance afterwards, keyed by
 * a name: the property named in an expression, an explicit name, or otherwise the name of the
 * calling member (the command property), so that two commands created without a name never share
 * one key.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.Extensions;

namespace IxleLia.Framework.UI
{
    public class CommandHolder
    {
        private readonly Dictionary<string, ICommand> _commands = new Dictionary<string, ICommand>();

        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action executeCommandAction)
        {
            return GetOrCreateCommand(commandNameExpression, executeCommandAction, null);
        }

        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action<object> executeCommandAction)
        {
            return GetOrCreateCommand(commandNameExpression, executeCommandAction, null);
        }

        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action executeCommandAction, IDynamicCondition condition)
        {
            return GetOrCreate(commandNameExpression.GetPropertySymbol(), () => new ActionInvokingCommand(executeCommandAction, condition));
        }

        public ICommand GetOrCreateCommand<T>(Expression<Func<T>> commandNameExpression, Action<object> executeCommandAction, IDynamicCondition condition)
        {
            return GetOrCreate(commandNameExpression.GetPropertySymbol(), () => new ActionInvokingCommand(executeCommandAction, condition));
        }

        public ICommand GetOrCreateCommand(Action executeCommandAction, string commandName)
        {
            return GetOrCreate(commandName, () => new ActionInvokingCommand(executeCommandAction));
        }

        public ICommand GetOrCreateCommand(Action executeCommandAction, IDynamicCondition condition = null, [CallerMemberName] string commandName = null)
        {
            return GetOrCreate(commandName, () => new ActionInvokingCommand(executeCommandAction, condition));
        }

        public ICommand GetOrCreateCommand(Action<object> executeCommandAction, IDynamicCondition condition = null, [CallerMemberName] string commandName = null)
        {
            return GetOrCreate(commandName, () => new ActionInvokingCommand(executeCommandAction, condition));
        }

        /// <summary>
        /// The command parameter is cast to T before the action runs.
        /// </summary>
        public ICommand GetOrCreateCommand<T>(Action<T> executeCommandAction, IDynamicCondition condition = null, [CallerMemberName] string commandName = null)
        {
            return GetOrCreate(commandName, () => new ActionInvokingCommand(parameter => executeCommandAction((T)parameter), condition));
        }

        private ICommand GetOrCreate(string commandName, Func<ICommand> createCommand)
        {
            if (string.IsNullOrEmpty(commandName))
            {
                throw new ArgumentException("A command needs a name.", nameof(commandName));
            }

            if (!_commands.TryGetValue(commandName, out var command))
            {
                command = createCommand();
                _commands.Add(commandName, command);
            }
            return command;
        }
    }
}
