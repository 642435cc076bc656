using System;

namespace IxleLia.Framework.UI.UndoRedo
{
    /// <summary>
    /// The undo redo manager, interacts with the undo queue to execute undo/redo actions.
    /// </summary>
    public interface IUndoRedoManager
    {
        /// <summary>
        /// Event that is fired when the return value of <see cref="CanUndo"/> or <see cref="CanRedo"/> changes.
        /// </summary>
        event EventHandler<EventArgs> CanUndoRedoChanged;

        /// <summary>
        /// Returns whether undo can be executed, or if there are any commands to be undone
        /// </summary>
        bool CanUndo();

        /// <summary>
        /// Returns whether redo can be executed, or if there are any commands to be redone
        /// </summary>
        bool CanRedo();

        /// <summary>
        /// Executes Undo operation
        /// </summary>
        void Undo();

        /// <summary>
        /// Executes Redo operation
        /// </summary>
        void Redo();
    }
}
