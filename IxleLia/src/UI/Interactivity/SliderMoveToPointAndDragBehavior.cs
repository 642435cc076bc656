/*
 * Makes a click on a slider's track jump the value to the clicked point and then keep dragging. It
 * does this by turning off the built-in move-to-point and replaying the press on the thumb. The
 * track is found in the template once the slider loads; the mouse handler is added then and
 * removed on unload.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.UI.Interactivity
{
    public class SliderMoveToPointAndDragBehavior : Behavior<Slider>
    {
        Track _track;

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.Loaded += HandleObjectLoaded;
            AssociatedObject.Unloaded += HandleObjectUnloaded;
        }

        protected override void OnDetaching()
        {
            AssociatedObject.Loaded -= HandleObjectLoaded;
            AssociatedObject.Unloaded -= HandleObjectUnloaded;
            AssociatedObject.PreviewMouseDown -= HandlePreviewMouseDown;
            base.OnDetaching();
        }

        void HandleObjectUnloaded(object sender, RoutedEventArgs e)
        {
            AssociatedObject.PreviewMouseDown -= HandlePreviewMouseDown;
        }

        void HandleObjectLoaded(object sender, RoutedEventArgs e)
        {
            _track = AssociatedObject.Template.FindName("PART_Track", AssociatedObject) as Track;
            // Without a PART_Track the slider keeps its default behavior, because the handler is
            // never added.
            if (_track == null) return;
            AssociatedObject.IsMoveToPointEnabled = false;
            AssociatedObject.PreviewMouseDown += HandlePreviewMouseDown;
        }

        void HandlePreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            var point = e.MouseDevice.GetPosition(_track);
            var value = _track.ValueFromPoint(point);

            if (double.IsNaN(value) || double.IsInfinity(value) || _track.Thumb.IsMouseOver)
                return;
                
            AssociatedObject.SetCurrentValue(RangeBase.ValueProperty, value);
            // Queued at Input priority, so it runs after this event and after the layout pass that
            // moves the thumb to the new value, letting the thumb begin a drag under the pointer.
            Dispatcher.BeginInvoke(new Action(() => _track.Thumb.RaiseEvent(new MouseButtonEventArgs(e.MouseDevice, e.Timestamp, e.ChangedButton)
                { RoutedEvent = UIElement.MouseLeftButtonDownEvent } )), System.Windows.Threading.DispatcherPriority.Input);
            e.Handled = true;
        }
    }
}
