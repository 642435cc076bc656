/*
 * Undoable change of one property on one object: Do writes the new value, Undo the old one. With
 * merging on, a change that directly follows a change of the same property on the same object is
 * combined with it, so one Undo returns to the value before the first of them.
 */
using System.Reflection;

namespace IxleLia.Framework.UI.UndoRedo
{
    public class ChangePropertyCommand : IUndoableCommand, ICombinableCommand
    {
        private readonly PropertyInfo _property;
        private readonly object _target;
        private readonly object _newValue;
        private readonly object _oldValue;
        private readonly bool _mergeSimilarSubsequentCommands;

        public ChangePropertyCommand(PropertyInfo property, object target, object newValue, object oldValue, bool mergeSimilarSubsequentCommands)
        {
            _property = property;
            _target = target;
            _newValue = newValue;
            _oldValue = oldValue;
            _mergeSimilarSubsequentCommands = mergeSimilarSubsequentCommands;
        }

        public void Do()
        {
            _property.SetValue(_target, _newValue, null);
        }

        public void Undo()
        {
            _property.SetValue(_target, _oldValue, null);
        }

        bool ICombinableCommand.TryCombine(IUndoableCommand previous, out IUndoableCommand combined)
        {
            combined = null;
            var previousChange = previous as ChangePropertyCommand;
            if (!_mergeSimilarSubsequentCommands
                || previousChange == null
                || !previousChange._mergeSimilarSubsequentCommands
                || !Equals(previousChange._property, _property)
                || !ReferenceEquals(previousChange._target, _target))
            {
                return false;
            }

            combined = new ChangePropertyCommand(_property, _target, _newValue, previousChange._oldValue, true);
            return true;
        }
    }
}
