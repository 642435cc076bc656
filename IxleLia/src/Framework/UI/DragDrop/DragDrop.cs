/*
 * Drag and drop between the items of items controls (the sidebar tree's playlists), through
 * handlers set as attached properties. A drag starts once the mouse, pressed on an item of a drag
 * source, has moved past the system drag distance: the drag handler (DefaultDragHandler when none
 * is set) fills the data and effects. Over a drop target, a drag started here is described to the
 * drop handler, which sets the effects and the adorner (a line at the insert position, shown
 * through DragDropManager's feedback adorner); a drop it accepts is handed to it, and the drag
 * handler is told. Other drags (songs, files) are left to the
 * DragDropManager advisors.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace IxleLia.Framework.UI.DragDrop
{
    public static class DragDrop
    {
        private const string DataFormat = "IxleLia.Framework.UI.DragDrop";

        public static readonly DependencyProperty IsDragSourceProperty =
            DependencyProperty.RegisterAttached("IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty =
            DependencyProperty.RegisterAttached("IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DragHandlerProperty =
            DependencyProperty.RegisterAttached("DragHandler", typeof(IDragSource), typeof(DragDrop));

        public static readonly DependencyProperty DropHandlerProperty =
            DependencyProperty.RegisterAttached("DropHandler", typeof(IDropTarget), typeof(DragDrop));

        private static readonly IDragSource DefaultHandler = new DefaultDragHandler();
        private static DragInfo _dragInfo;
        private static Adorner _adorner;

        public static bool GetIsDragSource(DependencyObject element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(DependencyObject element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(DependencyObject element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(DependencyObject element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDragSource GetDragHandler(DependencyObject element) => (IDragSource)element.GetValue(DragHandlerProperty);

        public static void SetDragHandler(DependencyObject element, IDragSource value) => element.SetValue(DragHandlerProperty, value);

        public static IDropTarget GetDropHandler(DependencyObject element) => (IDropTarget)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(DependencyObject element, IDropTarget value) => element.SetValue(DropHandlerProperty, value);

        /// <summary>
        /// The innermost item container under the element (items of a tree sit in their parent's
        /// container), and the items control that holds it; with no item, null and the control.
        /// </summary>
        internal static UIElement FindItemContainer(ItemsControl itemsControl, DependencyObject element, out ItemsControl itemsOwner)
        {
            UIElement item = null;
            itemsOwner = itemsControl;
            for (var owner = itemsControl; owner != null && element != null; owner = item as ItemsControl)
            {
                if (!(owner.ContainerFromElement(element) is UIElement container))
                {
                    break;
                }

                item = container;
                itemsOwner = owner;
            }
            return item;
        }

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl source))
            {
                return;
            }

            source.PreviewMouseLeftButtonDown -= HandleDragSourceMouseDown;
            source.PreviewMouseMove -= HandleDragSourceMouseMove;
            source.PreviewMouseLeftButtonUp -= HandleDragSourceMouseUp;
            if ((bool)e.NewValue)
            {
                source.PreviewMouseLeftButtonDown += HandleDragSourceMouseDown;
                source.PreviewMouseMove += HandleDragSourceMouseMove;
                source.PreviewMouseLeftButtonUp += HandleDragSourceMouseUp;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ItemsControl target))
            {
                return;
            }

            target.PreviewDragEnter -= HandleDropTargetDragOver;
            target.PreviewDragOver -= HandleDropTargetDragOver;
            target.PreviewDragLeave -= HandleDropTargetDragLeave;
            target.PreviewDrop -= HandleDropTargetDrop;
            if ((bool)e.NewValue)
            {
                target.AllowDrop = true;
                target.PreviewDragEnter += HandleDropTargetDragOver;
                target.PreviewDragOver += HandleDropTargetDragOver;
                target.PreviewDragLeave += HandleDropTargetDragLeave;
                target.PreviewDrop += HandleDropTargetDrop;
            }
        }

        private static void HandleDragSourceMouseDown(object sender, MouseButtonEventArgs e)
        {
            var source = (ItemsControl)sender;
            var item = FindItemContainer(source, e.OriginalSource as DependencyObject, out var itemsOwner);
            _dragInfo = item == null ? null : new DragInfo(source, item, itemsOwner, e.GetPosition(source));
        }

        private static void HandleDragSourceMouseUp(object sender, MouseButtonEventArgs e)
        {
            _dragInfo = null;
        }

        private static void HandleDragSourceMouseMove(object sender, MouseEventArgs e)
        {
            var dragInfo = _dragInfo;
            if (dragInfo == null || dragInfo.VisualSource != sender || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var position = e.GetPosition(dragInfo.VisualSource);
            if (Math.Abs(position.X - dragInfo.DragStartPosition.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - dragInfo.DragStartPosition.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            (GetDragHandler(dragInfo.VisualSource) ?? DefaultHandler).StartDrag(dragInfo);
            if (dragInfo.Effects != DragDropEffects.None && dragInfo.Data != null)
            {
                System.Windows.DragDrop.DoDragDrop(dragInfo.VisualSource, new DataObject(DataFormat, dragInfo.Data), dragInfo.Effects);
            }
            _dragInfo = null;
            RemoveAdorner();
        }

        /// <summary>
        /// Null for a drag that did not start here, which is then left to other handlers.
        /// </summary>
        private static DropInfo GetDropInfo(object sender, DragEventArgs e)
        {
            if (_dragInfo == null || !e.Data.GetDataPresent(DataFormat))
            {
                return null;
            }

            var dropInfo = new DropInfo((ItemsControl)sender, e, _dragInfo);
            GetDropHandler((DependencyObject)sender)?.DragOver(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
            return dropInfo;
        }

        private static void HandleDropTargetDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = GetDropInfo(sender, e);
            RemoveAdorner();
            var item = dropInfo?.VisualTargetItem;
            var layer = item == null || dropInfo.DropTargetAdorner == null ? null : AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
            if (layer == null)
            {
                return;
            }

            // The handlers only ask for the insert line, drawn along the edge the drop goes to.
            var bounds = item.TransformToAncestor(dropInfo.VisualTarget).TransformBounds(new Rect(item.RenderSize));
            var line = new Border { Width = bounds.Width, Height = 2, Background = SystemColors.HighlightBrush };
            var adorner = new DragDropManager.FeedbackAdorner(dropInfo.VisualTarget, line, false);
            adorner.MoveTo(dropInfo.InsertPosition == RelativeInsertPosition.AfterTargetItem ? bounds.BottomLeft : bounds.TopLeft);
            layer.Add(adorner);
            _adorner = adorner;
        }

        private static void HandleDropTargetDragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        private static void HandleDropTargetDrop(object sender, DragEventArgs e)
        {
            RemoveAdorner();
            var dropInfo = GetDropInfo(sender, e);
            if (dropInfo != null && dropInfo.Effects != DragDropEffects.None)
            {
                GetDropHandler((DependencyObject)sender).Drop(dropInfo);
                (GetDragHandler(dropInfo.DragInfo.VisualSource) ?? DefaultHandler).Dropped(dropInfo);
            }
        }

        private static void RemoveAdorner()
        {
            if (_adorner != null)
            {
                AdornerLayer.GetAdornerLayer(_adorner.AdornedElement)?.Remove(_adorner);
                _adorner = null;
            }
        }
    }
}
