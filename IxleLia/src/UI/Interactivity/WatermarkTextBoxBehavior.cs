using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

using Microsoft.Xaml.Behaviors;

using IxleLia.Framework.Extensions;

namespace IxleLia.UI.Interactivity
{
    /// <summary>
    /// Shows WatermarkText over an attached TextBox while it is empty, unfocused and visible, using
    /// an adorner so the Text property stays empty.
    /// </summary>
    public class WatermarkTextBoxBehavior : Behavior<TextBox>
    {
        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register("WatermarkText", typeof(string), typeof(WatermarkTextBoxBehavior), new UIPropertyMetadata(null));
        public static readonly DependencyProperty WatermarkStyleProperty = DependencyProperty.Register("WatermarkStyle", typeof(Style), typeof(WatermarkTextBoxBehavior), new UIPropertyMetadata(null));

        public string WatermarkText
        {
            get => (string)GetValue(WatermarkTextProperty);
            set => SetValue(WatermarkTextProperty, value);
        }

        public Style WatermarkStyle
        {
            get => (Style)GetValue(WatermarkStyleProperty);
            set => SetValue(WatermarkStyleProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();

            AssociatedObject.GotFocus += UpdateState;
            AssociatedObject.LostFocus += UpdateState;
            AssociatedObject.Loaded += UpdateState;
            AssociatedObject.TextChanged += UpdateState;

            AssociatedObject.IsVisibleChanged += AssociatedObject_IsVisibleChanged;

            // Runs once at attach time because Loaded or a focus change may not follow if the box
            // is already loaded.
            UpdateAdornerState();
        }

        private void UpdateAdornerState()
        {
            // Any one of focus, typed text or hidden state removes the watermark, so the hint
            // never overlaps input.
            if (!AssociatedObject.IsKeyboardFocused
                && AssociatedObject.Text.Length == 0
                && AssociatedObject.IsVisible)
            {
                AddAdorner();
            }
            else
            {
                RemoveAdorner();
            }
        }

        private void RemoveAdorner()
        {
            // The adorner layer is null before the box is in a visual tree with an
            // AdornerDecorator, so both add and remove do nothing then.
            var adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);
            if (adornerLayer == null)
            {
                return;
            }

            // GetAdorners returns null when nothing is adorned, hence the empty fallback; only the
            // first TextBoxAdorner is removed.
            var textBoxAdorner = adornerLayer.GetAdorners(AssociatedObject)
                .EmptyIfNull()
                .OfType<TextBoxAdorner>()
                .FirstOrDefault();

            if (textBoxAdorner != null)
            {
                adornerLayer.Remove(textBoxAdorner);
            }
        }

        private void AddAdorner()
        {
            var adornerLayer = AdornerLayer.GetAdornerLayer(AssociatedObject);
            if (adornerLayer == null)
            {
                return;
            }

            // A new adorner is added on every qualifying event, for example each LostFocus while
            // empty, after removing an earlier one.
            RemoveAdorner();
            var adorner = new TextBoxAdorner(AssociatedObject, WatermarkText, WatermarkStyle);
            adornerLayer.Add(adorner);
        }

        protected override void OnDetaching()
        {
            base.OnDetaching();
            // Unsubscribes the same handlers OnAttached added so the TextBox does not keep calling
            // this behavior.
            AssociatedObject.GotFocus -= UpdateState;
            AssociatedObject.LostFocus -= UpdateState;
            AssociatedObject.Loaded -= UpdateState;
            AssociatedObject.TextChanged -= UpdateState;

            AssociatedObject.IsVisibleChanged -= AssociatedObject_IsVisibleChanged;
        }

        private void AssociatedObject_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateAdornerState();
        }

        /// <summary>
        /// Focus, Loaded and TextChanged events share one handler because each only needs the
        /// state re-evaluated.
        /// </summary>
        private void UpdateState(object sender, RoutedEventArgs e)
        {
            UpdateAdornerState();
        }
    }
}
