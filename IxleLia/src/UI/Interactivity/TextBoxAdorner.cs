/*
 * Adorner that draws one styled TextBlock holding a label over the adorned element. It measures to
 * the label's desired size, arranges the label across the full space it is given, and reports that
 * block as its only visual child.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxleLia.UI.Interactivity
{
    internal class TextBoxAdorner : Adorner
    {
        readonly TextBlock _textBlock;

        public TextBoxAdorner(UIElement adornedElement, string label, Style labelStyle)
            : base(adornedElement)
        {
            _textBlock = new TextBlock { Style = labelStyle, Text = label };
            AddVisualChild(_textBlock);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _textBlock.Measure(constraint);
            return _textBlock.DesiredSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            _textBlock.Arrange(new Rect(new Point(), finalSize));
            return finalSize;
        }

        protected override Visual GetVisualChild(int index)
        {
            // The index is ignored because VisualChildrenCount is always 1.
            return _textBlock;
        }

        protected override int VisualChildrenCount
        {
            get { return 1; }
        }
    }
}
