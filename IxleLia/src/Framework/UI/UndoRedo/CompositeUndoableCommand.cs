/*
 * Groups several undoable commands into one unit that runs them in list order on Do and in reverse
 * order on Undo, so later steps that depend on earlier ones are reverted first. The undo manager
 * builds one of these for each completed transaction and then asks the newer composite to merge
 * with the one on top of its undo stack. A merge happens only when both sides allow it and hold
 * the same number of children. Those children are then merged pairwise by index into a fresh
 * composite.
 */
namespace IxleLia.Framework.UI.UndoRedo
{
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Bundles several undoable commands into a single command.
    /// </summary>
    internal class CompositeUndoableCommand : IUndoableCommand, ICombinableCommand
    {
        /// <summary>
        /// Gets a value indicating whether this instance should try
        /// to merge the commands in its Commands collection with subsequent or preceding commands of the same type.
        /// </summary>
        protected bool MergeSimilarSubsequentCommands { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="CompositeUndoableCommand"/> class.
        /// </summary>
        /// <param name="commands">The commands that are to be executed and undone.</param>
        /// <param name="mergeSimilarSubsequentCommands">
        /// A value indicating whether this instance should try
        ///  to merge its Commands collection with subsequent or preceding commands of the same type.
        /// </param>
        public CompositeUndoableCommand(IList<IUndoableCommand> commands, bool mergeSimilarSubsequentCommands)
        {
            // The flag is fixed at construction, and the list is stored as the same instance the
            // caller passed in, so caller and command share it.
            MergeSimilarSubsequentCommands = mergeSimilarSubsequentCommands;
            Commands = commands;
        }

        /// <summary>
        /// Gets the list of commands that are to be execute and undone.
        /// </summary>
        protected IList<IUndoableCommand> Commands { get; private set; } 

        #region IUndoableCommand Members

        /// <summary>
        /// Executes all commands in the command's Commands collection.
        /// </summary>
        public void Do()
        {
            foreach (var command in Commands)
            {
                command.Do();
            }
        }

        /// <summary>
        /// Executes the commands in the command's Commands collection in reverse order.
        /// </summary>
        public void Undo()
        {
            // We need to undo the commands in reverse order of evaluation
            foreach (var command in Commands.Reverse())
            {
                // For children [set A, set B], Undo reverts B first and then A, so A's undo sees
                // the state A itself produced.
                command.Undo();
            }
        }

        #endregion

        #region ICombinableCommand Members

        /// <summary>
        /// Attempts to combine the current command with the specified command.
        /// </summary>
        /// <param name="previous">The command with which to combine the current command.</param>
        /// <param name="combined">
        /// When this method returns true, contains the combined command.
        /// When this method returns false, this parameter is null.
        /// </param>
        /// <returns>
        /// true when the current command was combined with the given command
        /// and all child commands were also combined where applicable, false otherwise.
        /// </returns>
        public bool TryCombine(IUndoableCommand previous, out IUndoableCommand combined)
        {
            // Children with the same index will be compared to each other
            // assuming the order they were added to the composite is still the same.
            // This might be sufficient for the current use cases but consider
            // a more elaborate associated model if this code needs to be reused.
            var previousComposite = previous as CompositeUndoableCommand;
            // Any one of three checks rejects the merge: previous is not a composite, either side
            // disallows merging, or the child counts differ, for example 2 children against 3.
            if (previousComposite == null
                || CommandCanBeMerged(previousComposite) == false
                || previousComposite.Commands.Count != Commands.Count)
            {
                combined = null;
                return false;
            }

            // Example: previous [A1, B1] and current [A2, B2] give [A2+A1, B2+B1] only when both
            // pairs merge; if B2 refuses, the loop stops with one child and the count test below
            // fails. Two empty composites combine into an empty one.
            var combinedChildren = new List<IUndoableCommand>();
            for (var i = 0; i < Commands.Count; i++)
            {
                var combinedChild = TryCombineChild(Commands[i], previousComposite.Commands[i]);
                if (combinedChild == null)
                {
                    break;
                }

                combinedChildren.Add(combinedChild);
            }

            if (combinedChildren.Count == Commands.Count)
            {
                // Both inputs needed the flag set to pass the check above, so the result keeps the
                // flag and can merge again with a later composite.
                combined = new CompositeUndoableCommand(combinedChildren, mergeSimilarSubsequentCommands: true);
                return true;
            }

            combined = null;
            return false;
        }

        private bool CommandCanBeMerged(CompositeUndoableCommand previousComposite)
        {
            return MergeSimilarSubsequentCommands && previousComposite.MergeSimilarSubsequentCommands;
        }

        private IUndoableCommand TryCombineChild(IUndoableCommand current, IUndoableCommand previous)
        {
            // Children must share the exact runtime type, and the current child decides whether
            // and how it absorbs the previous one.
            if (current.GetType() != previous.GetType() || !(current is ICombinableCommand))
            {
                return null;
            }

            IUndoableCommand combinedChild;
            var combinable = (ICombinableCommand) current;
            if (!combinable.TryCombine(previous, out combinedChild))
            {
                return null;
            }

            return combinedChild;
        }

        #endregion
    }
}
