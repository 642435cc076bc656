/*
 * Covers a window with a semi-transparent white layer while leaving the adorned element uncovered,
 * so only that element stays visible and clickable. OnRender paints a white rectangle the size of
 * the whole window. GetLayoutClip cuts the element's own layout slot out of that area. Both rely
 * on WindowRect, which maps the window's bounds into the element's coordinates.
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace IxleLia.UI.Controls
{
    public class ModalScreenAdorner : Adorner
    {
        private UIElement _control;
        private bool _excludeModalControlFromLayout;
        /// <summary>
        /// Applies to the whole adorner, so the white rectangle lets 15% of the window underneath
        /// show through.
        /// </summary>
        private const double _opacity = 0.85;

        public ModalScreenAdorner(UIElement adornedElement) : base(adornedElement)
        {
            _excludeModalControlFromLayout = true;

            _control = adornedElement;

            Opacity = _opacity;
        }

        public Window Window { get; set; }

        public bool ExcludeModalControlFromLayout
        {
            get { return _excludeModalControlFromLayout; }
            set { _excludeModalControlFromLayout = value; }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(new SolidColorBrush(Colors.White), null, WindowRect());

            base.OnRender(drawingContext);
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            GeometryGroup group = new GeometryGroup();

            // create a clip of the whole screen
            group.Children.Add(new RectangleGeometry(WindowRect()));

            // when using the modality for dialogs, one would like to still be able to click on the dialog
            if (_excludeModalControlFromLayout)
            {
                // GeometryGroup defaults to the EvenOdd fill rule, so this rectangle's overlap
                // with the window rectangle is removed from the clip rather than added. That
                // leaves the element's slot unpainted and open to clicks.
                group.Children.Add(new RectangleGeometry(new Rect(layoutSlotSize)));
            }

            return group;
        }

        private Rect WindowRect()
        {
            if (_control == null)
            {
                throw new ArgumentException("cannot adorn a null control");
            }

            Window window = Window ?? Application.Current.MainWindow;

            if (window == null)
            {
                throw new ArgumentException("can't get main window");
            }

            GeneralTransform windowControlTransform = _control.TransformToAncestor(window);
            if (windowControlTransform == null || windowControlTransform.Inverse == null)
            {
                throw new ArgumentException("no transform to window");
            }

            // Inverting the element-to-window transform maps the window origin into element space.
            // For an element at (200,100) in an 800x600 window, this gives (-200,-100) here and
            // (600,500) as lowerRight.
            Point upperLeft = windowControlTransform.Inverse.Transform(new Point(0, 0));

            Point lowerRight = upperLeft;
            lowerRight.Offset(window.ActualWidth, window.ActualHeight);

            return new Rect(upperLeft, lowerRight);
        }
    }
}
