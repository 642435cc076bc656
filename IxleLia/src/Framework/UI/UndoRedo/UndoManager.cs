/*
 * Keeps the edit history as two stacks. Execute runs a command and pushes it onto the undo stack;
 * Undo reverts the top command and moves it to the redo stack; Redo re-runs it and moves it back.
 * A new edit clears the redo stack, so undone steps are discarded. Transactions form a third
 * stack: while any is open, executed commands are collected by the innermost one, and closing it
 * wraps them in a composite that goes to the enclosing transaction or, at the outermost level, to
 * the undo stack. Pushes try to merge with the top entry, and CanUndoRedoChanged is raised
 * whenever either history stack changes.
 */
namespace IxleLia.Framework.UI.UndoRedo
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Disposables;

    /// <summary>
    /// Represents a queue for undoable commands, that allows to undo commands previously
    /// executed on the queue and redo undone commands.
    /// </summary>
    public class UndoManager : IUndoQueue, IUndoRedoManager
    {
        /// <summary>
        /// Open transactions, innermost on top; they must be closed in the reverse order of
        /// opening.
        /// </summary>
        private readonly Stack<Transaction> _transactions = new Stack<Transaction>();
        private readonly Stack<IUndoableCommand> _undoStack = new Stack<IUndoableCommand>();
        private readonly Stack<IUndoableCommand> _redoStack = new Stack<IUndoableCommand>();

        #region IUndoQueue Members

        /// <summary>
        /// Occurs when the can undo / redo state of the queue changes.
        /// </summary>
        public event EventHandler<EventArgs> CanUndoRedoChanged;

        /// <summary>
        /// Marks the beginning of a group of changes that will be undone and redone together.
        /// Use the return value as an argument to a using statement and place queue.Execute calls within that block.
        /// </summary>
        /// <param name="mergeSimilarSubsequentCommands">
        /// A value indicating whether a command resulting from this transaction
        /// should try  to merge itself with subsequent or preceding commands of the same type.
        /// </param>
        /// <returns>
        /// An object to represent the transaction. This object must be disposed to signal
        /// that the transaction is complete and no further commands should be enlisted.
        /// </returns>
        public IDisposable BeginTransaction(bool mergeSimilarSubsequentCommands)
        {
            var transaction = new Transaction(mergeSimilarSubsequentCommands);
            _transactions.Push(transaction);
            // Disposing the returned object closes this specific transaction, so a using block
            // that ends out of order raises the exception in CompleteTransaction.
            return Disposable.Create(() => CompleteTransaction(transaction));
        }

        private void CompleteTransaction(Transaction transaction)
        {
            // The check runs before the pop, so closing an outer transaction while an inner one is
            // still open throws and leaves the stack intact.
            if (_transactions.Count == 0 || transaction != _transactions.Peek())
            {
                throw new InvalidOperationException("A transaction can only be completed after all of its children.");
            }

            _transactions.Pop();
            // An empty transaction leaves no entry, so a using block that executed nothing creates
            // no undo step.
            if (!transaction.HasCommands)
            {
                return;
            }

            var compositeCommand = transaction.GetCompositeCommand();
            // Closing an inner transaction adds its composite as one child of the outer one, and
            // only the outermost close touches the undo stack.
            if (_transactions.Count == 0)
            {
                AddCommandToUndoStack(compositeCommand);
            }
            else
            {
                _transactions.Peek().EnlistCommand(compositeCommand);
            }
        }

        /// <summary>
        /// Executes a command on the queue.
        /// </summary>
        /// <param name="command">The command to execute.</param>
        public void Execute(IUndoableCommand command)
        {
            // The command runs before it is recorded, so if Do throws, neither the transaction nor
            // the undo stack sees it.
            command.Do();

            // Additional commands executed in a nested transaction are assumed to be part of the transaction
            if (_transactions.Count > 0)
            {
                _transactions.Peek().EnlistCommand(command);
                return;
            }

            AddCommandToUndoStack(command);
        }

        private void AddCommandToUndoStack(IUndoableCommand command)
        {
            PushToUndoStack(command);
            // Redo is cleared here but not in Redo, so a new edit after an undo drops the undone
            // commands for good.
            _redoStack.Clear();

            OnCanUndoRedoChanged(EventArgs.Empty);
        }

        private void PushToUndoStack(IUndoableCommand command)
        {
            // Example: two merging composites from successive transactions collapse into one
            // entry, so a single Undo reverts both.
            var combinedCommand = TryCombineWithPrevious(command);
            if (combinedCommand != null)
            {
                _undoStack.Pop();
                _undoStack.Push(combinedCommand);
            }
            else
            {
                _undoStack.Push(command);
            }
        }

        private IUndoableCommand TryCombineWithPrevious(IUndoableCommand command)
        {
            if (!_undoStack.Any())
            {
                return null;
            }

            var currentCommandType = command.GetType();
            var previousCommandType = _undoStack.Peek().GetType();
            // The top entry must have exactly the same runtime type as the new command, and the
            // new command performs the merge, with the top entry as its previous command.
            if (currentCommandType != previousCommandType
                || !(command is ICombinableCommand)
                || !((command as ICombinableCommand).TryCombine(_undoStack.Peek(), out var combinedCommand)))
            {
                return null;
            }

            return combinedCommand;
        }

        /// <summary>
        /// Clears all commands from the queue.
        /// </summary>
        public void Reset()
        {
            // Open transactions stay on their stack; only the two history stacks are emptied.
            _undoStack.Clear();
            _redoStack.Clear();
            OnCanUndoRedoChanged(EventArgs.Empty);
        }

        #endregion

        #region IUndoRedoManager Members

        /// <summary>
        /// Determines whether this instance can undo a command.
        /// </summary>
        /// <returns>
        /// true if the command can undo, or false if the command cannot undo.
        /// </returns>
        public bool CanUndo()
        {
            return _undoStack.Any();
        }

        /// <summary>
        /// Determines whether this instance can redo a command.
        /// </summary>
        /// <returns>
        /// true if the command can redo, or false if the command cannot redo.
        /// </returns>
        public bool CanRedo()
        {
            return _redoStack.Any();
        }

        /// <summary>
        /// Reverts the last executed command and stores its state for redoing.
        /// </summary>
        public void Undo()
        {
            if (_undoStack.Any())
            {
                var previousCommand = _undoStack.Pop();
                previousCommand.Undo();
                _redoStack.Push(previousCommand);
                OnCanUndoRedoChanged(EventArgs.Empty);
            }
        }

        /// <summary>
        /// Re-executes the last undone command.
        /// </summary>
        public void Redo()
        {
            if (_redoStack.Any())
            {
                var previousCommand = _redoStack.Pop();
                previousCommand.Do();
                // Redo pushes directly instead of going through PushToUndoStack, so a redone
                // command is never merged with its neighbour.
                _undoStack.Push(previousCommand);
                OnCanUndoRedoChanged(EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// Raises the <see cref="CanUndoRedoChanged"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected void OnCanUndoRedoChanged(EventArgs e)
        {
            // Copying the delegate to a local keeps a handler removed between the null check and
            // the call from causing a null reference.
            var eventHandler = CanUndoRedoChanged;
            if (eventHandler != null)
            {
                eventHandler(this, e);
            }
        }

        private class Transaction
        {
            private readonly bool _mergeSimilarSubsequentCommands;
            /// <summary>
            /// GetCompositeCommand hands this list over as is, so composite and transaction share
            /// it; the transaction is popped before that hand-off, so later commands go to other
            /// transactions.
            /// </summary>
            private List<IUndoableCommand> _commands = new List<IUndoableCommand>();

            public Transaction(bool mergeSimilarSubsequentCommands)
            {
                _mergeSimilarSubsequentCommands = mergeSimilarSubsequentCommands;
            }

            public void EnlistCommand(IUndoableCommand command)
            {
                _commands.Add(command);
            }

            public bool HasCommands
            {
                get { return _commands.Count > 0; }
            }

            public IUndoableCommand GetCompositeCommand()
            {
                return new CompositeUndoableCommand(_commands, _mergeSimilarSubsequentCommands);
            }
        }
    }
}
