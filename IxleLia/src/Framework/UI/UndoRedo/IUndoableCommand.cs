namespace IxleLia.Framework.UI.UndoRedo
{
    /// <summary>
    /// A undoable command, is somewhat equal to <see cref="BaseCommand"/>, but is specific for managing actions that need an undo/redo-able characteristic.
    /// </summary>
    /// <remarks>To consume this command, please use the <see cref="UndoQueue"/> or derive from the <see cref="UndoableCommand"/> class.</remarks>
    public interface IUndoableCommand
    {
        /// <summary>
        /// Performs the action of the command.
        /// </summary>
        void Do();

        /// <summary>
        /// Performs the undo action of the command.
        /// </summary>
        void Undo();
    }
}
