namespace IxleLia.UI.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;

    public class ViewRangeAnimationManager : Animatable
    {
        DateTime _previousRenderTime;
        DateTime _previousPresentTime;
        int _frameCount;
        bool _forceConstantUpdate;
        public event PropertyChangedCallback OnCurrentValueChanged;

        static void HandleCurrentValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as ViewRangeAnimationManager)?.HandleCurrentValueChanged(e);
        }

        void HandleCurrentValueChanged(DependencyPropertyChangedEventArgs e)
        {
            if (OnCurrentValueChanged != null)
            {
                OnCurrentValueChanged(this, e);
            }
        }

        readonly List<TaskCompletionSource<bool>> _renderTasks = new List<TaskCompletionSource<bool>>();
        DateTime _lastFrameUpdateTime = new DateTime(0);
        DispatcherTimer _renderTimeoutTimer = new DispatcherTimer();

        public ViewRange Target
        {
            get => (ViewRange)GetValue(TargetProperty);
            set => SetValue(TargetProperty, value);
        }

        public ViewRange CurrentValue
        {
            get => (ViewRange)GetValue(CurrentValueProperty);
            set => SetValue(CurrentValueProperty, value);
        }

        ViewRange PendingValue
        {
            get => (ViewRange)GetValue(PendingValueProperty);
            set => SetValue(PendingValueProperty, value);
        }

        public ViewRange RenderedValue
        {
            get => (ViewRange)GetValue(RenderedValueProperty);
            set => SetValue(RenderedValueProperty, value);
        }

        static readonly DependencyProperty CurrentValueProperty =
            DependencyProperty.Register("CurrentValue", typeof(ViewRange), typeof(ViewRangeAnimationManager),
                new UIPropertyMetadata(ViewRange.Empty, HandleCurrentValueChanged));

        static readonly DependencyProperty RenderedValueProperty =
            DependencyProperty.Register("RenderedValue", typeof(ViewRange), typeof(ViewRangeAnimationManager),
                new UIPropertyMetadata(ViewRange.Empty));

        public static readonly DependencyProperty PendingValueProperty =
            DependencyProperty.Register("PendingValue", typeof(ViewRange), typeof(ViewRangeAnimationManager),
                new UIPropertyMetadata(ViewRange.Empty));

        public static readonly DependencyProperty TargetProperty =
            DependencyProperty.Register("Target", typeof(ViewRange), typeof(ViewRangeAnimationManager),
                new UIPropertyMetadata(HandleTargetPropertyChanged));

        static void HandleTargetPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // An animation step is taken only when the target really changes and differs from the
            // range already shown.
            if (e.OldValue != e.NewValue && e.NewValue != d.GetValue(CurrentValueProperty))
            {
                ((ViewRangeAnimationManager)d).PerformAnimationStep((ViewRange)e.NewValue);
            }
        }



        public void BeginAnimations()
        {
            // Each call adds another handler. Calls must be paired with EndAnimations, or frames
            // are processed once per extra subscription.
            CompositionTargetEx.FrameUpdating += HandleRendering;
        }

        public void EndAnimations()
        {
            CompositionTargetEx.FrameUpdating -= HandleRendering;
        }

        void HandleRendering(object sender, EventArgs e)
        {
            RenderingEventArgs re = (RenderingEventArgs)e;
            // Keeping the render timestamp's ticks lets elapsed time be measured between frames.
            UpdateFrame(new DateTime(re.RenderingTime.Ticks));
        }

        void UpdateFrame(DateTime updateTime)
        {
            // Rendering can fire more than once for the same frame with an identical timestamp, so
            // repeated times are ignored and the range advances at most once per frame.
            if (_lastFrameUpdateTime.Equals(updateTime))
                return;
            _lastFrameUpdateTime = updateTime;
            PerformAnimationStep();
            if (_forceConstantUpdate)
            {
                var v = CurrentValue;
                // While constant updates are forced, the range is zoomed about its midpoint by a
                // tiny factor that cycles through four values, so CurrentValue changes every frame
                // and a redraw is published. For example, frame 6 gives 6 & 3 = 2, so the factor
                // is 0.0001 * 3 = 0.0003.
                CurrentValue = v.Zoom(0.0001 * (1 + (_frameCount & 3)), .5 * (CurrentValue.Start + CurrentValue.End), 0.0001);
            }
            ++_frameCount;
            {
                var v = PendingValue;
                // The range is published to RenderedValue only when it differs from the last
                // published value, so an idle view triggers no redraws.
                if (!v.Equals(CurrentValue))
                {
                    PendingValue = CurrentValue;
                    _previousPresentTime = DateTime.Now;
                    RenderedValue = PendingValue;
                }
            }
        }

        void PerformAnimationStep()
        {
            PerformAnimationStep(Target, _lastFrameUpdateTime);
        }

        void PerformAnimationStep(ViewRange target)
        {
            PerformAnimationStep(target, _lastFrameUpdateTime);
        }

        void PerformAnimationStep(ViewRange target, DateTime now)
        {
            var renderTimeSpan = now - _previousRenderTime;
            // A clock that steps backwards would give a negative span. Clamping it to zero keeps
            // the interpolation from running in reverse.
            if (renderTimeSpan.Ticks < 0)
                renderTimeSpan = TimeSpan.Zero;

            // This time is the base for the next span, so each step covers only the time since the
            // previous step.
            _previousRenderTime = now;

            CurrentValue = CurrentValue.Interpolate(target, renderTimeSpan.TotalSeconds);
        }

        public void SkipToValue(ViewRange value)
        {
            // CurrentValue is assigned before Target, so the shown range already equals the new
            // target and there is nothing left to animate toward.
            Target = CurrentValue = value;
        }

        //required by Animatable
        protected override Freezable CreateInstanceCore()
        {
            // Freezable cloning requires a fresh instance of this exact type.
            return new ViewRangeAnimationManager();
        }
    }
}
