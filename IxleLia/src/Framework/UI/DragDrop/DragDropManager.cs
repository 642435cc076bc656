/*
 * Runs drag and drop for elements that carry a drag source or drop target advisor (attached
 * properties set in XAML). A drag starts once the mouse, pressed on a draggable element, has moved
 * past the system drag distance; the advisor supplies the data and is told the final effects.
 * Over a drop target, data the advisor accepts gets the effects it chooses and, if it supplies
 * one, a feedback element shown in the adorner layer of its top container near the mouse. The
 * current effects are also set as the inherited CurrentEffect property on that feedback element,
 * so it can show whether the drop will move or copy. A drop hands the data and the position to
 * the advisor.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace IxleLia.Framework.UI.DragDrop
{
    /// <summary>
    /// All drag state is held in static fields, so one drag at a time is tracked across every
    /// element that uses these properties.
    /// </summary>
    public static class DragDropManager
    {
        /// <summary>
        /// Assigning an advisor hooks the element's preview mouse events and hands the element to
        /// the advisor as SourceUI.
        /// </summary>
        public static readonly DependencyProperty DragSourceAdvisorProperty =
            DependencyProperty.RegisterAttached("DragSourceAdvisor", typeof(IDragSourceAdvisor), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null, OnDragSourceAdvisorChanged));

        /// <summary>
        /// Assigning an advisor sets AllowDrop, hooks the element's preview drag events and hands
        /// the element to the advisor as TargetUI.
        /// </summary>
        public static readonly DependencyProperty DropTargetAdvisorProperty =
            DependencyProperty.RegisterAttached("DropTargetAdvisor", typeof(IDropTargetAdvisor), typeof(DragDropManager),
                new FrameworkPropertyMetadata(null, OnDropTargetAdvisorChanged));

        /// <summary>
        /// Inherits lets any element inside the feedback read the effect that is set on the
        /// feedback element itself.
        /// </summary>
        public static readonly DependencyProperty CurrentEffectProperty =
            DependencyProperty.RegisterAttached("CurrentEffect", typeof(DragDropEffects), typeof(DragDropManager),
                new FrameworkPropertyMetadata(DragDropEffects.None, FrameworkPropertyMetadataOptions.Inherits));

        /// <summary>
        /// Mouse position at the last press, relative to the element whose advisor received it;
        /// drag distance is measured from here.
        /// </summary>
        private static Point _dragStartPoint;
        /// <summary>
        /// The pressed element while a drag may still start; null otherwise. It is cleared on mouse
        /// up and as soon as a drag begins, so one press starts at most one drag.
        /// </summary>
        private static UIElement _draggedElement;
        /// <summary>
        /// The single feedback adorner on screen. RemoveFeedback runs before a new one is made, so
        /// two are never shown at once.
        /// </summary>
        private static FeedbackAdorner _feedbackAdorner;

        public static IDragSourceAdvisor GetDragSourceAdvisor(DependencyObject element)
        {
            return (IDragSourceAdvisor)element.GetValue(DragSourceAdvisorProperty);
        }

        public static void SetDragSourceAdvisor(DependencyObject element, IDragSourceAdvisor value)
        {
            element.SetValue(DragSourceAdvisorProperty, value);
        }

        public static IDropTargetAdvisor GetDropTargetAdvisor(DependencyObject element)
        {
            return (IDropTargetAdvisor)element.GetValue(DropTargetAdvisorProperty);
        }

        public static void SetDropTargetAdvisor(DependencyObject element, IDropTargetAdvisor value)
        {
            element.SetValue(DropTargetAdvisorProperty, value);
        }

        /// <summary>
        /// Read on the feedback element or any descendant, this gives the effect that UpdateDrag
        /// set on the feedback.
        /// </summary>
        public static DragDropEffects GetCurrentEffect(DependencyObject element)
        {
            return (DragDropEffects)element.GetValue(CurrentEffectProperty);
        }

        public static void SetCurrentEffect(DependencyObject element, DragDropEffects value)
        {
            element.SetValue(CurrentEffectProperty, value);
        }

        /// <summary>
        /// Handlers are always removed first, so reassigning an advisor never doubles the
        /// subscriptions, and setting null only detaches. Elements that are not UIElements are
        /// ignored.
        /// </summary>
        private static void OnDragSourceAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement source))
            {
                return;
            }

            source.PreviewMouseLeftButtonDown -= HandleDragSourceMouseDown;
            source.PreviewMouseMove -= HandleDragSourceMouseMove;
            source.PreviewMouseLeftButtonUp -= HandleDragSourceMouseUp;

            if (e.NewValue is IDragSourceAdvisor advisor)
            {
                advisor.SourceUI = source;
                source.PreviewMouseLeftButtonDown += HandleDragSourceMouseDown;
                source.PreviewMouseMove += HandleDragSourceMouseMove;
                source.PreviewMouseLeftButtonUp += HandleDragSourceMouseUp;
            }
        }

        /// <summary>
        /// Same detach-then-attach pattern as for drag sources.
        /// </summary>
        private static void OnDropTargetAdvisorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement target))
            {
                return;
            }

            target.PreviewDragEnter -= HandleDropTargetDragEnter;
            target.PreviewDragOver -= HandleDropTargetDragOver;
            target.PreviewDragLeave -= HandleDropTargetDragLeave;
            target.PreviewDrop -= HandleDropTargetDrop;

            if (e.NewValue is IDropTargetAdvisor advisor)
            {
                advisor.TargetUI = target;
                target.AllowDrop = true;
                target.PreviewDragEnter += HandleDropTargetDragEnter;
                target.PreviewDragOver += HandleDropTargetDragOver;
                target.PreviewDragLeave += HandleDropTargetDragLeave;
                target.PreviewDrop += HandleDropTargetDrop;
            }
        }

        /// <summary>
        /// OriginalSource is the innermost element hit, often a child of the source, and the
        /// advisor decides whether it can be dragged. A hit on a non-UIElement leaves no drag
        /// pending, but the start point is updated on every press.
        /// </summary>
        private static void HandleDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var advisor = GetDragSourceAdvisor((DependencyObject)sender);
            var element = e.OriginalSource as UIElement;
            _draggedElement = element != null && advisor.IsDraggable(element) ? element : null;
            _dragStartPoint = e.GetPosition((IInputElement)sender);
        }

        private static void HandleDragSourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            _draggedElement = null;
        }

        /// <summary>
        /// A drag begins when the move reaches the horizontal or the vertical system distance. For
        /// example, if both distances were 4, a move of (3, 5) starts a drag because Y reached 4,
        /// while (3, 3) does not.
        /// </summary>
        private static void HandleDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            if (_draggedElement == null || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var position = e.GetPosition((IInputElement)sender);
            if (System.Math.Abs(position.X - _dragStartPoint.X) < SystemParameters.MinimumHorizontalDragDistance
                && System.Math.Abs(position.Y - _dragStartPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            var advisor = GetDragSourceAdvisor((DependencyObject)sender);
            // The pending element is cleared before DoDragDrop, which blocks until the drag ends.
            // Mouse moves handled during that time therefore cannot start a second drag.
            var draggedElement = _draggedElement;
            _draggedElement = null;

            var data = advisor.GetDataObject(draggedElement);
            // The drag is started from the advisor's SourceUI, not from sender. The returned
            // effect is the one the drop target settled on, or None when the drag was cancelled or
            // rejected.
            var finalEffects = System.Windows.DragDrop.DoDragDrop(advisor.SourceUI, data, advisor.SupportedEffects);
            advisor.FinishDrag(draggedElement, finalEffects);
            // Clears any feedback still shown when the drag ends, for example after cancelling
            // with the mouse still over a target.
            RemoveFeedback();
        }

        /// <summary>
        /// Rejected data gets None and no feedback. Accepted data replaces any earlier adorner, for
        /// example one from an enclosing target, with this advisor's feedback in the adorner layer
        /// of its top container. Without feedback or a layer, the drag still proceeds, just without
        /// a visual.
        /// </summary>
        private static void HandleDropTargetDragEnter(object sender, DragEventArgs e)
        {
            var advisor = GetDropTargetAdvisor((DependencyObject)sender);
            if (!advisor.IsValidDataObject(e.Data))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            RemoveFeedback();
            var feedback = advisor.GetVisualFeedback(e.Data);
            var topContainer = advisor.GetTopContainer();
            var adornerLayer = topContainer == null ? null : AdornerLayer.GetAdornerLayer(topContainer);
            if (feedback != null && adornerLayer != null)
            {
                _feedbackAdorner = new FeedbackAdorner(topContainer, feedback, advisor.ApplyMouseOffset);
                adornerLayer.Add(_feedbackAdorner);
            }

            UpdateDrag(advisor, e);
        }

        /// <summary>
        /// Validity is checked again on every move. No feedback is created here, so feedback exists
        /// only if DragEnter made it.
        /// </summary>
        private static void HandleDropTargetDragOver(object sender, DragEventArgs e)
        {
            var advisor = GetDropTargetAdvisor((DependencyObject)sender);
            if (!advisor.IsValidDataObject(e.Data))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            UpdateDrag(advisor, e);
        }

        private static void HandleDropTargetDragLeave(object sender, DragEventArgs e)
        {
            // Leaving for a child of the target also raises DragLeave; the feedback is only
            // removed once the mouse is outside the target.
            var target = (UIElement)sender;
            // Compares the position with the target's own bounds. For a 200 by 100 target, leaving
            // at (50, 40) into a child keeps the feedback, while (205, 40) removes it. A point
            // exactly on an edge, such as (200, 40), counts as inside.
            var position = e.GetPosition(target);
            if (!new Rect(target.RenderSize).Contains(position))
            {
                RemoveFeedback();
            }
            // Marked handled whether or not the mouse really left, so the leave is not processed
            // further up the tree.
            e.Handled = true;
        }

        /// <summary>
        /// Feedback is removed before the check, so it disappears even for rejected data. The
        /// effect set here becomes the result that DoDragDrop returns to the source's FinishDrag.
        /// </summary>
        private static void HandleDropTargetDrop(object sender, DragEventArgs e)
        {
            var advisor = GetDropTargetAdvisor((DependencyObject)sender);
            RemoveFeedback();
            if (!advisor.IsValidDataObject(e.Data))
            {
                e.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            e.Effects = advisor.UpdateEffects(e.Data, e.Effects, e.AllowedEffects);
            if (e.Effects != DragDropEffects.None)
            {
                // The drop position is given relative to the advisor's TargetUI, not to sender or
                // the top container.
                advisor.OnDropCompleted(e.Data, e.GetPosition(advisor.TargetUI));
            }
            e.Handled = true;
        }

        /// <summary>
        /// The advisor chooses the effect from the current and allowed effects, and the result
        /// becomes the cursor shown. The feedback gets the same effect through CurrentEffect, so
        /// the two always agree.
        /// </summary>
        private static void UpdateDrag(IDropTargetAdvisor advisor, DragEventArgs e)
        {
            e.Effects = advisor.UpdateEffects(e.Data, e.Effects, e.AllowedEffects);
            if (_feedbackAdorner != null)
            {
                SetCurrentEffect(_feedbackAdorner.Feedback, e.Effects);
                // The position is taken relative to the top container, because the adorner
                // arranges its child in that element's coordinates.
                _feedbackAdorner.MoveTo(e.GetPosition(_feedbackAdorner.AdornedElement));
            }
            e.Handled = true;
        }

        /// <summary>
        /// If the adorned element no longer has an adorner layer, nothing is removed, but the field
        /// is still cleared so a new adorner can be made.
        /// </summary>
        private static void RemoveFeedback()
        {
            if (_feedbackAdorner != null)
            {
                AdornerLayer.GetAdornerLayer(_feedbackAdorner.AdornedElement)?.Remove(_feedbackAdorner);
                _feedbackAdorner = null;
            }
        }

        /// <summary>
        /// Shows the feedback element over the top container at the mouse position, or (with the
        /// mouse offset) just below and right of the pointer so it does not hide the drop point.
        /// </summary>
        internal class FeedbackAdorner : Adorner
        {
            /// <summary>
            /// Added to both coordinates. For example, a mouse at (100, 50) places the feedback at
            /// (116, 66).
            /// </summary>
            private const double MouseOffset = 16;
            /// <summary>
            /// Holds the feedback as the adorner's only visual child; VisualChildrenCount and
            /// GetVisualChild expose it to layout and rendering.
            /// </summary>
            private readonly VisualCollection _children;
            private readonly bool _applyMouseOffset;
            /// <summary>
            /// Starts at (0, 0). DragEnter calls UpdateDrag right after adding the adorner, so
            /// MoveTo sets the real position at once.
            /// </summary>
            private Point _position;

            public FeedbackAdorner(UIElement adornedElement, UIElement feedback, bool applyMouseOffset)
                : base(adornedElement)
            {
                Feedback = feedback;
                _applyMouseOffset = applyMouseOffset;
                _children = new VisualCollection(this) { feedback };
                // Keeps the adorner from being hit-tested, so it does not become the element under
                // the mouse in place of the drop targets beneath it.
                IsHitTestVisible = false;
            }

            public UIElement Feedback { get; }

            /// <summary>
            /// Only the position changes, not the size, so an arrange pass is enough to move the
            /// feedback.
            /// </summary>
            public void MoveTo(Point position)
            {
                _position = _applyMouseOffset ? new Point(position.X + MouseOffset, position.Y + MouseOffset) : position;
                InvalidateArrange();
            }

            protected override int VisualChildrenCount => _children.Count;

            protected override Visual GetVisualChild(int index) => _children[index];

            /// <summary>
            /// The adorner asks for exactly the feedback's desired size.
            /// </summary>
            protected override Size MeasureOverride(Size constraint)
            {
                Feedback.Measure(constraint);
                return Feedback.DesiredSize;
            }

            /// <summary>
            /// The feedback is placed at the stored position at its desired size, and may reach
            /// beyond the adorner's own arranged area.
            /// </summary>
            protected override Size ArrangeOverride(Size finalSize)
            {
                Feedback.Arrange(new Rect(_position, Feedback.DesiredSize));
                return finalSize;
            }
        }
    }
}
