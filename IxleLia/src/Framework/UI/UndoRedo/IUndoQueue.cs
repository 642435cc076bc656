using System;

namespace IxleLia.Framework.UI.UndoRedo
{
    /// <summary>
    /// Interface for the <see cref="UndoQueue"/>, the queue keeps track of actions that need to be undone.
    /// </summary>
    public interface IUndoQueue
    {
        /// <summary>
        /// Begins a transaction (case independant).
        /// </summary>
        /// <param name="mergeSimilarSubsequentCommands">Flag to see if you want to merge similar subsequent commands, which only call the first and last command in the transaction. Refer to <see cref="ICombinableCommand.TryCombine"/> for the method that combines the commands.</param>
        IDisposable BeginTransaction(bool mergeSimilarSubsequentCommands = false);

        /// <summary>
        /// Executes an <see cref="IUndoableCommand"/> by calling first <see cref="IUndoableCommand.Do()"/> then adding the command to the queue.
        /// </summary>
        /// <param name="command">The command to be executed.</param>
        void Execute(IUndoableCommand command);

        /// <summary>
        /// Clears the queues of Undo and Redo.
        /// Use this function when your data has been changed in a way that redo or undoing the previous operations could lead to exceptions or
        /// strange behaviour.
        /// </summary>
        void Reset();
    }
}
