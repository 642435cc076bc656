using System;
using System.Windows.Input;

namespace SetupUI.Framework.UI
{
    public abstract class CommandBase : ICommand
    {
        /// <summary>
        /// When implemented in a derived class, runs the commands logic.
        /// </summary>
        public abstract void Execute(object parameter);

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        /// <summary>
        /// Invoked to determine whether this command should execute in its current state. Defaults to true.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return true;
        }

        /// <summary>
        /// Forces this command to re-evaluate the CanExecute state. However, this method relies on the
        /// CommandManager.RequerySuggested event, so it will not cause the requery to occur immediately.
        /// </summary>
        protected void RaiseCanExecuteChanged()
        {
            CommandManager.InvalidateRequerySuggested();
        }
    }
}
