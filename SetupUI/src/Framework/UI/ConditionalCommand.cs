using System;
using SetupUI.Framework.Conditions;

namespace SetupUI.Framework.UI
{
    /// <summary>
    /// A command that can execute while its condition holds, and asks for a requery whenever the
    /// condition reports a change.
    /// </summary>
    public abstract class ConditionalCommand : CommandBase
    {
        private IDynamicCondition _condition;

        public IDynamicCondition Condition
        {
            get { return _condition; }
            set
            {
                if (_condition != null)
                    _condition.Changed -= HandleConditionChanged;
                _condition = value;
                if (_condition != null)
                    _condition.Changed += HandleConditionChanged;
            }
        }

        public override bool CanExecute(object parameter)
        {
            return _condition == null || _condition.Evaluate();
        }

        private void HandleConditionChanged(object sender, EventArgs e)
        {
            RaiseCanExecuteChanged();
        }
    }
}
