using System.Windows;

namespace IxleLia.UI.Views
{
    public class DropPlayFeedbackControl : DropFeedbackControl
    {
        /// <summary>
        /// Overrides the default Operation so this control shows "Play" with no update logic.
        /// </summary>
        static DropPlayFeedbackControl()
        {
            var operationProperty = OperationProperty;
            operationProperty.OverrideMetadata(typeof(DropPlayFeedbackControl), new UIPropertyMetadata("Play"));
        }

        /// <summary>
        /// Left empty so the base class never replaces "Play" with Add or Move texts.
        /// </summary>
        protected override void UpdateState()
        {
            //Always display these as Play hints.
        }
    }
}
