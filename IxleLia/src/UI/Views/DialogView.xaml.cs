using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace IxleLia.UI.Views
{
    [ContentProperty("BodyContent")]
    public partial class DialogView : UserControl
    {
        /// <summary>
        /// Header and body are dependency properties so XAML can bind or set arbitrary content for
        /// the template to place.
        /// </summary>
        public static readonly DependencyProperty HeaderContentProperty =
            DependencyProperty.Register("HeaderContent", typeof(object), typeof(DialogView), new PropertyMetadata(null));
        public static readonly DependencyProperty BodyContentProperty =
            DependencyProperty.Register("BodyContent", typeof(object), typeof(DialogView), new PropertyMetadata(null));

        public DialogView()
        {
            InitializeComponent();
        }

        public object HeaderContent
        {
            get => GetValue(HeaderContentProperty);
            set => SetValue(HeaderContentProperty, value);
        }

        public object BodyContent
        {
            get => GetValue(BodyContentProperty);
            set => SetValue(BodyContentProperty, value);
        }
    }
}
