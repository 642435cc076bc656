using System.Windows;
using System.Windows.Controls;
using MahApps.Metro.IconPacks;
using IxleLia.Framework;
using IxleLia.UI.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for ConfirmDialog.xaml
    /// </summary>
    public partial class ConfirmDialog : DialogWindow
    {
        public static readonly DependencyProperty MaterialsIconKindProperty = DependencyProperty.Register("MaterialsIconKind", typeof(PackIconMaterialKind), typeof(ConfirmDialog));
        public static readonly DependencyProperty PromptProperty = DependencyProperty.Register("Prompt", typeof(string), typeof(ConfirmDialog), new PropertyMetadata((object)string.Empty));
        public static readonly DependencyProperty SubTextProperty = DependencyProperty.Register("SubText", typeof(string), typeof(ConfirmDialog));
        /// <summary>
        /// YesNo is the default, so a dialog never given Buttons shows Yes and a visible cancel
        /// button.
        /// </summary>
        public static readonly DependencyProperty ButtonsProperty = DependencyProperty.Register("Buttons", typeof(MessageBoxButton), typeof(ConfirmDialog), new UIPropertyMetadata(MessageBoxButton.YesNo, HandleButtonsChanged));
        public static readonly DependencyProperty AcceptButtonTextProperty = DependencyProperty.Register("AcceptButtonText", typeof(string), typeof(ConfirmDialog), new PropertyMetadata((object)null));
        public static readonly DependencyProperty AcceptButtonVisibilityProperty = DependencyProperty.Register("AcceptButtonVisibility", typeof(Visibility), typeof(ConfirmDialog), new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty CancelButtonTextProperty = DependencyProperty.Register("CancelButtonText", typeof(string), typeof(ConfirmDialog), new PropertyMetadata((object)null));
        public static readonly DependencyProperty CancelButtonVisibilityProperty = DependencyProperty.Register("CancelButtonVisibility", typeof(Visibility), typeof(ConfirmDialog), new PropertyMetadata(Visibility.Visible));

        /// <summary>
        /// Prompt becomes null rather than the registered empty-string default, because the other
        /// constructor always assigns it.
        /// </summary>
        public ConfirmDialog()
            : this(null)
        {
        }

        public ConfirmDialog(string prompt)
        {
            InitializeComponent();
            Prompt = prompt;
        }

        public PackIconMaterialKind MaterialsIconKind
        {
            get { return (PackIconMaterialKind)GetValue(MaterialsIconKindProperty); }
            set { SetValue(MaterialsIconKindProperty, value); }
        }

        public string Prompt
        {
            get { return (string)GetValue(PromptProperty); }
            set { SetValue(PromptProperty, value); }
        }

        public string SubText
        {
            get { return (string)GetValue(SubTextProperty); }
            set { SetValue(SubTextProperty, value); }
        }

        public MessageBoxButton Buttons
        {
            get { return (MessageBoxButton)GetValue(ButtonsProperty); }
            set { SetValue(ButtonsProperty, value); }
        }

        public string AcceptButtonText
        {
            get { return (string)GetValue(AcceptButtonTextProperty); }
            set { SetValue(AcceptButtonTextProperty, value); }
        }

        public Visibility AcceptButtonVisibility
        {
            get { return (Visibility)GetValue(AcceptButtonVisibilityProperty); }
            set { SetValue(AcceptButtonVisibilityProperty, value); }
        }

        public Visibility CancelButtonVisibility
        {
            get { return (Visibility)GetValue(CancelButtonVisibilityProperty); }
            set { SetValue(CancelButtonVisibilityProperty, value); }
        }

        public string CancelButtonText
        {
            get { return (string)GetValue(CancelButtonTextProperty); }
            set { SetValue(CancelButtonTextProperty, value); }
        }

        /// <summary>
        /// The WPF callback is static, so it forwards to the instance whose Buttons value changed.
        /// </summary>
        private static void HandleButtonsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ConfirmDialog)d).HandleButtonsChanged();
        }

        /// <summary>
        /// Only OK and YesNo are handled; any other Buttons value leaves text and visibility as
        /// they were. CancelButtonText is never set here, so its value comes from elsewhere.
        /// </summary>
        private void HandleButtonsChanged()
        {
            if (Buttons == MessageBoxButton.OK) {
                // An OK-only dialog hides cancel, so the accept button is the only way to close
                // it.
                CancelButtonVisibility = Visibility.Collapsed;
                AcceptButtonVisibility = Visibility.Visible;
                AcceptButtonText = "OK";
            }
            else if (Buttons == MessageBoxButton.YesNo) {
                CancelButtonVisibility = Visibility.Visible;
                AcceptButtonVisibility = Visibility.Visible;
                AcceptButtonText = "Yes";
            }
        }

        /// <summary>
        /// Only the accept button sets a result here; DialogResult true also closes the modal
        /// window.
        /// </summary>
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
