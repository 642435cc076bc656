/*
 * Undoable command made of a do action and an undo action.
 */
using System;

namespace IxleLia.Framework.UI.UndoRedo
{
    public class ActionCommand : IUndoableCommand
    {
        private readonly Action _doAction;
        private readonly Action _undoAction;

        public ActionCommand(Action doAction, Action undoAction)
        {
            _doAction = doAction;
            _undoAction = undoAction;
        }

        public void Do()
        {
            _doAction();
        }

        public void Undo()
        {
            _undoAction();
        }
    }
}
