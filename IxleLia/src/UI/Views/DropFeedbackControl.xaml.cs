using System.Windows;
using System.ComponentModel;
using StringExtensions = IxleLia.Framework.Extensions.StringExtensions;
using DragDropManager = IxleLia.Framework.UI.DragDrop.DragDropManager;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for DropFeedbackControl.xaml
    /// </summary>
    public partial class DropFeedbackControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// UpdateState runs here so the texts are set before the current effect is first read.
        /// </summary>
        public DropFeedbackControl()
        {
            InitializeComponent();
            Loaded += HandleLoaded;
            Unloaded += HandleUnloaded;
            UpdateState();
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // Watches the attached drag effect only while loaded; Unloaded removes the handler so
            // the descriptor does not keep this control alive.
            GetCurrentEffectPropertyDescriptor().AddValueChanged(this, HandleCurrentEffectChanged);
        }

        private void HandleCurrentEffectChanged(object sender, System.EventArgs e)
        {
            UpdateState();
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            GetCurrentEffectPropertyDescriptor().RemoveValueChanged(this, HandleCurrentEffectChanged);
        }

        /// <summary>
        /// Reads the attached CurrentEffect property as it applies to this control type.
        /// </summary>
        DependencyPropertyDescriptor GetCurrentEffectPropertyDescriptor()
        {
            return DependencyPropertyDescriptor.FromProperty(
                DragDropManager.CurrentEffectProperty, typeof(DropFeedbackControl));
        }

        #region DependencyProperty TargetName

        /// <summary>
        /// Name of the drop target shown in the hint.
        /// </summary>
        public static readonly DependencyProperty TargetNameProperty =
            DependencyProperty.Register("TargetName", typeof(string), typeof(DropFeedbackControl),
                new UIPropertyMetadata((string)null));

        public string TargetName
        {
            get { return (string)GetValue(TargetNameProperty); }
            set { SetValue(TargetNameProperty, value); }
        }

        #endregion

        #region DependencyProperty Operation

        /// <summary>
        /// Set by UpdateState to "Move to" or "Add to"; subclasses can give it another default.
        /// </summary>
        public static readonly DependencyProperty OperationProperty =
            DependencyProperty.Register("Operation", typeof(string), typeof(DropFeedbackControl),
                new UIPropertyMetadata((string)null));

        public string Operation
        {
            get { return (string)GetValue(OperationProperty); }
            set { SetValue(OperationProperty, value); }
        }

        #endregion

        #region DependencyProperty Advice

        public static readonly DependencyProperty AdviceProperty =
            DependencyProperty.Register("Advice", typeof(string), typeof(DropFeedbackControl),
                new UIPropertyMetadata((string)null));

        public string Advice
        {
            get { return (string)GetValue(AdviceProperty); }
            set { SetValue(AdviceProperty, value); }
        }

        #endregion

        #region DependencyProperty IsMovePermitted

        /// <summary>
        /// Changing this value recomputes Operation and Advice.
        /// </summary>
        public static readonly DependencyProperty IsMovePermittedProperty =
            DependencyProperty.Register("IsMovePermitted", typeof(bool), typeof(DropFeedbackControl),
                new UIPropertyMetadata(false, HandleIsMovePermittedChanged));

        public bool IsMovePermitted
        {
            get { return (bool)GetValue(IsMovePermittedProperty); }
            set { SetValue(IsMovePermittedProperty, value); }
        }

        static void HandleIsMovePermittedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DropFeedbackControl)d).UpdateState();
        }

        #endregion

        #region DependencyProperty HasAdvice

        /// <summary>
        /// Derived from Advice; assigning it directly is overwritten on the next UpdateState.
        /// </summary>
        public static readonly DependencyProperty HasAdviceProperty =
            DependencyProperty.Register("HasAdvice", typeof(bool), typeof(DropFeedbackControl),
                new UIPropertyMetadata(false));

        public bool HasAdvice
        {
            get { return (bool)GetValue(HasAdviceProperty); }
            set { SetValue(HasAdviceProperty, value); }
        }

        #endregion

        /// <summary>
        /// A move is shown only when the effect includes Move and moving is permitted; otherwise it
        /// is an add, and the Shift hint appears only if a move could be made.
        /// </summary>
        protected virtual void UpdateState()
        {
            if (IsMoveOperation() && IsMovePermitted)
            {
                Operation = "Move to";
                Advice = "Release Shift to Add";
            }
            else
            {
                Operation = "Add to";
                if (IsMovePermitted)
                {
                    Advice = "Hold Shift to Move";
                }
                else
                {
                    Advice = "";
                }
            }

            // An empty Advice gives false, so the view can hide the advice line.
            HasAdvice = !StringExtensions.IsNullOrWhiteSpace(Advice);
        }

        private bool IsMoveOperation()
        {
            var effect = DragDropManager.GetCurrentEffect(this);
            // Effects are flags; tests only the Move bit, so Copy|Move also counts as a move.
            return (effect & DragDropEffects.Move) == DragDropEffects.Move;
        }
    }
}
