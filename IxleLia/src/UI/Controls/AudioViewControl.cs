/*
 * Draws the loaded track's waveform and keeps a playhead and time label over it. User input
 * changes the shared preparation deck: clicks seek, the wheel and zoom commands change the zoom,
 * scrolling moves the view, and commands jump between or add cue points. A target view range is
 * kept in _targetViewRange and in ViewRangeAnimationManager, which animates toward it or jumps to
 * it. Each frame from CompositionTargetEx runs HandleRendering, which re-centres the view on
 * playback while AutoScroll is on and copies the target range to the scroll properties. Child
 * controls are found only in HandleLoaded, so the pixel work needs the control to be loaded first.
 */
using Autofac;
using IxleLia.Audio;
using IxleLia.CuePointDev;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Helpers;
using IxleLia.Infrastructure;
using IxleLia.Messages;
using IxleLia.Models;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxleLia.UI.Controls
{
    /// <summary>
    /// Represents a control that displays audio waveform data with segments.
    /// </summary>
    public partial class AudioViewControl : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Zoom step used by the zoom in and zoom out commands, added to or taken from ZoomLevel on
        /// each press.
        /// </summary>
        private const double ZoomIncrement = 1.5;

        private readonly CommandHolder _commands = new CommandHolder();

        /// <summary>
        /// Lower bound handed to ViewRange.Zoom, so that zooming in stops at 16 in normal mode and
        /// at 1 in cue development mode.
        /// </summary>
        private double ViewRangeMinimum => !App.CueDevMode ? 16 : 1;

        // workaround to avoid unnecessary loading of singleton and automatic singleton registration, which occurs in Messenger constructor

        private Lazy<Messenger> _lazyMessenger = new Lazy<Messenger>(() => ContainerProvider.Container.Resolve<Messenger>());

        private Messenger _messenger => _lazyMessenger.Value;

        /// <summary>
        /// The constructor subscribes to this service's event, so the service is resolved as soon
        /// as the control is created.
        /// </summary>
        private Lazy<CuePointDevService> _lazyCuePointDevService = new Lazy<CuePointDevService>(() => ContainerProvider.Container.Resolve<CuePointDevService>());

        private CuePointDevService _cuePointDevService => _lazyCuePointDevService.Value;

        #region Dependency Properties

        public static readonly DependencyProperty KeyDisplayFormatProperty = DependencyProperty.Register("KeyDisplayFormat", typeof(KeyFormat), typeof(AudioViewControl), new UIPropertyMetadata(KeyFormat.Camelot));

        public static readonly DependencyProperty EngineProperty =
            DependencyProperty.Register("Engine", typeof(AudioPlayerEngine), typeof(AudioViewControl), new UIPropertyMetadata(null));

        public static readonly DependencyProperty SongStructureProperty =
            DependencyProperty.Register("SongStructure", typeof(EditableSongStructure), typeof(AudioViewControl), new UIPropertyMetadata(null));

        /// <summary>
        /// ScrollPosition is the start of the target view range in seconds, and its change callback
        /// turns outside changes, such as a bound scrollbar, into a scroll.
        /// </summary>
        public static readonly DependencyProperty ScrollPositionProperty =
            DependencyProperty.Register("ScrollPosition", typeof(double), typeof(AudioViewControl), new PropertyMetadata(0.0, HandleScrollPositionPropertyChanged));

        /// <summary>
        /// ScrollMaximum is the track's logical end minus the width of the target range, and it is
        /// updated every frame by UpdateScrollbar.
        /// </summary>
        public static readonly DependencyProperty ScrollMaximumProperty =
            DependencyProperty.Register("ScrollMaximum", typeof(double), typeof(AudioViewControl), new PropertyMetadata(0.0));


        public static readonly DependencyProperty ShowKeySegmentsProperty = DependencyProperty.Register(
    "ShowKeySegments", typeof(bool), typeof(AudioViewControl), new PropertyMetadata(false));

        public static readonly DependencyProperty ShowEnergySegmentsProperty = DependencyProperty.Register(
    "ShowEnergySegments", typeof(bool), typeof(AudioViewControl), new PropertyMetadata(false));

        public ViewRangeAnimationManager ViewRangeManager { get; private set; }

        protected MainThreadDeckWaveformViewRenderer WaveformRenderer { get; private set; }

        protected Canvas Playhead { get; private set; }

        protected TextBlock PlayheadTimeLabel { get; private set; }

        #endregion

        public KeyFormat KeyDisplayFormat
        {
            get { return (KeyFormat)GetValue(KeyDisplayFormatProperty); }
            set { SetValue(KeyDisplayFormatProperty, value); }
        }

        public AudioPlayerEngine Engine
        {
            get { return (AudioPlayerEngine)GetValue(EngineProperty); }
            set { SetValue(EngineProperty, value); }
        }

        /// <summary>
        /// The zoom level is stored on the shared deck, not on this control, and the setter raises
        /// PropertyChanged for bindings.
        /// </summary>
        public double ZoomLevel
        {
            get
            {
                return Deck.ZoomLevel;
            }

            set
            {
                Deck.ZoomLevel = value;
                OnPropertyChanged(nameof(ZoomLevel));
            }
        }

        /// <summary>
        /// The setter is private, and UpdateScrollbar writes through SetCurrentValue, so a binding
        /// set on the property stays in place.
        /// </summary>
        public double ScrollPosition
        {
            get { return (double)GetValue(ScrollPositionProperty); }
            private set { SetValue(ScrollPositionProperty, value); }
        }

        public double ScrollMaximum
        {
            get { return (double)GetValue(ScrollMaximumProperty); }
            private set { SetValue(ScrollMaximumProperty, value); }
        }

        public bool ShowKeySegments
        {
            get { return (bool)GetValue(ShowKeySegmentsProperty); }
            set { SetValue(ShowKeySegmentsProperty, value); }
        }

        public bool ShowEnergySegments
        {
            get { return (bool)GetValue(ShowEnergySegmentsProperty); }
            set { SetValue(ShowEnergySegmentsProperty, value); }
        }

        public bool DevCueMode => App.CueDevMode;

        public EditableSongStructure SongStructure
        {
            get { return (EditableSongStructure)GetValue(SongStructureProperty); }
            set { SetValue(SongStructureProperty, value); }
        }

        public PreparationDeck Deck => PreparationDeck.Instance;

        protected bool AutoScroll { get; set; }

        /// <summary>
        /// The range the view is moving toward, kept apart from the animated CurrentValue so that
        /// zoom and scroll steps build on where the view will end up.
        /// </summary>
        private ViewRange _targetViewRange;
        private TimeSpan _lastFrameUpdateTime;
        /// <summary>
        /// Set while this control writes ScrollPosition itself, so the change callback can tell
        /// those writes from the user's.
        /// </summary>
        private bool _internalScrollUpdate;
        /// <summary>
        /// Set when a new file arrives before its duration is known, and cleared once the view has
        /// been reset to the whole track.
        /// </summary>
        private bool _viewRangeResetPending;
        private EditableSongStructure _songStructure;

        static AudioViewControl()
        {
            // Points WPF at the style keyed by this type, so the template that holds the renderer,
            // the Playhead canvas and PlayheadTimeLabel is applied.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(AudioViewControl),
                new FrameworkPropertyMetadata(typeof(AudioViewControl)));
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AudioViewControl"/> class.
        /// </summary>
        public AudioViewControl()
        {
            ViewRangeManager = new ViewRangeAnimationManager();
            MouseLeftButtonDown += HandleMouseLeftButtonDown;
            KeyDown += HandleKeyPress;
            Loaded += HandleLoaded;
            PreviewMouseWheel += HandleMouseWheel;
            IsVisibleChanged += HandleIsVisibleChanged;
            Unloaded += HandleUnloaded;
            AutoScroll = true; // default to true
            // The renderer is only assigned in HandleLoaded, so this event needs the control to be
            // loaded before it fires; the theme event is only subscribed there.
            _cuePointDevService.WaveformRendererChanged += CuePointDevService_WaveformRendererChanged;
        }

        private void CuePointDevService_WaveformRendererChanged(object sender, EventArgs e)
        {
            // Redraws at once without waiting. A theme change instead waits for the redraw.
            WaveformRenderer.UpdateBitmap(flushCache: true, invalidateCurrentBitmap: true, waitForUpdate: false);
        }

        private void ThemeService_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IxleLia.Services.ApplicationThemeService.CurrentTheme))
            {
                this.WaveformRenderer.UpdateBitmap(flushCache: true, invalidateCurrentBitmap: true, waitForUpdate: true);
            }
        }

        private static void HandleScrollPositionPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as AudioViewControl).HandleScrollPositionChanged((double)e.NewValue);
        }

        /// <summary>
        /// Runs for outside changes to ScrollPosition: a user scroll turns off AutoScroll, so
        /// playback no longer pulls the view back, and moves the view to the new start.
        /// </summary>
        private void HandleScrollPositionChanged(double newValue)
        {
            // Don't update on an internal update - we're just doing this so we can respond to internal changes
            if (_internalScrollUpdate)
            {
                return;
            }

            AutoScroll = false;
            ScrollToTime(newValue);

            UpdateScrollbar();            
        }

        /// <summary>
        /// Notifies the background audio engine to update its playback position
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="EventArgs"/> instance containing the event data.</param>
        private void HandleMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            Focus();

            // Uses the animated range now shown on screen, not the target, so the seek time
            // matches what the user clicked on.
            ViewRange viewRange = ViewRangeManager.CurrentValue;
            Point mousePosition = e.GetPosition(WaveformRenderer);
            double actualWidth = WaveformRenderer.RenderSize.Width;
            double actualHeight = WaveformRenderer.RenderSize.Height;

            // Clicks outside the renderer's area, such as on other parts of the template, are
            // ignored.
            if (mousePosition.X < 0 || mousePosition.X >= actualWidth ||
                mousePosition.Y < 0 || mousePosition.Y >= actualHeight)
            {
                return;
            }

            // Turns the click's x position into seconds. For example, a click at x 200 on an
            // 800-pixel renderer showing 30 to 50 s gives 200/800 × 20 + 30 = 35 s.
            if (viewRange.End > viewRange.Start && actualWidth > 0)
            {
                double timeToSeekTo = mousePosition.X / actualWidth *
                                      viewRange.Range + viewRange.Start;
                // A click before the first energy segment's start time is sent to the start of the
                // track instead.
                if (SongStructure?.EnergySegments.Count > 0)
                {
                    double? beatToTime = SongStructure?.BeatGrid?.BeatToTime(SongStructure.EnergySegments.First().StartBeat);
                    if (beatToTime.HasValue && timeToSeekTo < beatToTime)
                    {
                        timeToSeekTo = 0;
                    }
                }

                // Are we fully zoomed in?
                if (Deck.ZoomLevel.Equals(Deck.MaxZoomLevel))
                {
                    // If we know the beat grid, then round to the closest beat
                    if (SongStructure?.BeatGrid != null)
                    {
                        // At full zoom the seek snaps to the nearest beat of the beat grid.
                        // Without a beat grid the exact clicked time is used.
                        TimeSpan closestBeat = SongStructure.BeatGrid.SnapTimeToNearestBeat(
                            TimeSpanHelper.GetPreciseTimeSpanFromSeconds(timeToSeekTo));
                        Deck.Seek(closestBeat);

                        return;
                    }
                }

                Deck.Seek(TimeSpanHelper.GetPreciseTimeSpanFromSeconds(timeToSeekTo));
            }
        }

        private void HandleLoaded(object sender, RoutedEventArgs e)
        {
            // An empty name makes FindChild return the first renderer of that type in the visual
            // tree, whatever its name.
            WaveformRenderer = FindChild<MainThreadDeckWaveformViewRenderer>(this, "");
            Playhead = FindChild<Canvas>(this, "Playhead");
            PlayheadTimeLabel = FindChild<TextBlock>(this, "PlayheadTimeLabel");

            if (IsVisible)
            {
                // Starts per-frame updates only when the control is visible.
                // HandleIsVisibleChanged starts and stops them later.
                StartAnimations();
            }

            // The shared deck and theme service are released on unload and taken up again here.
            Deck.PropertyChanged -= HandleDeckPropertyChanged;
            Deck.PropertyChanged += HandleDeckPropertyChanged;
            App.ThemeService.PropertyChanged -= ThemeService_PropertyChanged;
            App.ThemeService.PropertyChanged += ThemeService_PropertyChanged;
            // Moves the playhead each time the animated range changes, so the playhead stays on
            // its time while the view scrolls or zooms.
            ViewRangeManager.OnCurrentValueChanged += (a, b) =>
            {
                UpdatePlayheadPosition();
            };

            // Raises ZoomLevel for bindings only when the deck's value has become 0. Changes made
            // through this control's setter raise the event already.
            Deck.ObservePropertyChanged(d => d.ZoomLevel).SubscribeWeakly(this, (target, v) =>
            {
                if (Deck.ZoomLevel == 0)
                {
                    OnPropertyChanged(nameof(ZoomLevel));
                }
            });
            UpdatePlayheadPosition();
        }

        /// <summary>
        /// Turns the per-frame handler and the range animations off while the control is hidden.
        /// </summary>
        private void HandleIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only do this if we've actually been loaded - otherwise we don't have access to child controls
            if (!IsLoaded)
            {
                return;
            }

            if (IsVisible)
            {
                StartAnimations();
            }
            else
            {
                EndAnimations();
            }
        }

        private void HandleUnloaded(object sender, RoutedEventArgs e)
        {
            EndAnimations();
            Deck.PropertyChanged -= HandleDeckPropertyChanged;
            App.ThemeService.PropertyChanged -= ThemeService_PropertyChanged;
        }

        /// <summary>
        /// Reacts to the deck: a new file resets the view, starting playback turns AutoScroll back
        /// on, a known duration finishes a pending reset, and changes to position, duration, load
        /// state or error state move the playhead.
        /// </summary>
        private void HandleDeckPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.FileNamePropertyName) == 0)
            {
                ResetViewRange();
            }

            // If we're playing the track, ensure autoscroll
            if (String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.IsPlayingPropertyName) == 0)
            {
                AutoScroll = true; // always enable autoscroll when file plays
            }

            // Are we waiting for a valid Duration to reset?
            if (String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.DurationPropertyName) == 0)
            {
                ResetViewRangeIfPending();
            }

            if (String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.PositionPropertyName) == 0
                || String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.DurationPropertyName) == 0
                || String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.IsFileLoadedPropertyName) == 0
                || String.CompareOrdinal(e.PropertyName, IxleLia.Audio.Deck.HasMediaErrorPropertyName) == 0)
            {
                UpdatePlayheadPosition();
            }
        }

        /// <summary>
        /// The reset is only marked as pending here, because a freshly loaded file may not have a
        /// duration yet. The Duration change handled in HandleDeckPropertyChanged tries again.
        /// </summary>
        private void ResetViewRange()
        {
            // Set the viewport to the duration of this file (if the duration is available)
            _viewRangeResetPending = true;
            ResetViewRangeIfPending();
        }

        private void ResetViewRangeIfPending()
        {
            if (!_viewRangeResetPending)
            {
                return;
            }

            // LogicalEnd is used, not Duration. While it is 0 or less, the flag stays set and
            // nothing moves.
            double duration = Deck.LogicalEnd.TotalSeconds;
            if (duration > 0)
            {
                // We can do the work - clear the Pending flag
                MoveViewRangeTo(new ViewRange(0, duration));
                _viewRangeResetPending = false;
            }
        }

        private void HandleRendering(object sender, EventArgs e)
        {
            var args = (RenderingEventArgs)e;
            TimeSpan renderingTime = args.RenderingTime;
            // The frame event can report the same RenderingTime more than once, and only a new
            // value counts as a real frame.
            bool isFrameUpdate = !_lastFrameUpdateTime.Equals(renderingTime);
            _lastFrameUpdateTime = renderingTime;


            // Same as the deck, update only on actual frames
            if (AutoScroll && Deck.IsPlaying && isFrameUpdate)
            {
                // The flag keeps the scroll writes caused by auto-scrolling from being read as a
                // user scroll, which would turn AutoScroll off.
                _internalScrollUpdate = true;
                UpdateViewRange(GetCurrentTime());
                _internalScrollUpdate = false;
            }

            // Runs every frame, even when paused, so the scroll properties follow zooms and
            // animations started elsewhere.
            UpdateScrollbar();
        }

        /// <summary>
        /// Updates the view range and animate to the target if necessary.
        /// </summary>
        /// <param name="position">The position in seconds of the browser.</param>
        public void UpdateViewRange(double position)
        {
            // Keeps the target's width and centres it on the position, then shifts it left by the
            // seconds that 9.5 pixels cover. For example, with a 20 s width and position 60, the
            // view before the shift is 50 to 70 s.
            double deltaSeconds = _targetViewRange.GetSecondsPerPixel(WaveformRenderer.ActualWidth) * 9.5d; //9.5 pixel offset between playhead and waveform renderer;
            ViewRange targetViewRange = new ViewRange(position - (_targetViewRange.Range * 0.5d) - deltaSeconds,
                position + (_targetViewRange.Range * 0.5d) - deltaSeconds);
            targetViewRange = ConstrainViewRange(targetViewRange);
            // If the range shown on screen is already within IsCloseTo's tolerance of 1.0 of the
            // new target at both ends, it jumps there. Otherwise it animates, so large moves glide
            // and small per-frame steps do not lag behind.
            if (ViewRangeManager.RenderedValue.Start.IsCloseTo(targetViewRange.Start, 1.0) &&
                ViewRangeManager.RenderedValue.End.IsCloseTo(targetViewRange.End, 1.0))
            {
                MoveViewRangeTo(targetViewRange);
            }
            else
            {
                AnimateViewRangeTo(targetViewRange);
            }
        }

        private void UpdateScrollbar()
        {
            _internalScrollUpdate = true; // bypasses standard AutoScroll setting rules
            // For example, a 180 s track with a 20 s target range gives a maximum of 160, so the
            // scrollbar's last position shows the final 20 s.
            SetCurrentValue(ScrollMaximumProperty, Deck.LogicalEnd.TotalSeconds - ViewRangeManager.Target.Range);
            SetCurrentValue(ScrollPositionProperty, ViewRangeManager.Target.Start);
            _internalScrollUpdate = false;
        }

        /// <summary>
        /// Handles a key press event.
        /// </summary>
        /// <param name="sender">The sender of the event.</param>
        /// <param name="e">The key input event arguments.</param>
        private void HandleKeyPress(object sender, KeyEventArgs e)
        {
            // Keys do nothing until an engine is bound. Right and Left are marked handled so they
            // do not bubble on to parent controls.
            if (Engine == null)
            {
                return;
            }

            if (e.Key == Key.Right)
            {
                Engine.FastForward();
                e.Handled = true;
            }
            else if (e.Key == Key.Left)
            {
                Engine.Rewind();
                e.Handled = true;
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // The playhead's pixel position depends on the renderer's width, so it is worked out
            // again when the size changes.
            UpdatePlayheadPosition();
        }

        private void UpdatePlayheadPosition()
        {
            // Are we in the middle of binding or loading?
            PreparationDeck deck = Deck;
            // Playhead is null until HandleLoaded has run, so earlier calls from size or deck
            // changes return here.
            if (deck == null || Playhead == null)
            {
                return;
            }

            ViewRange viewRange = ViewRangeManager.CurrentValue;
            // The playhead is hidden when no file is loaded, the duration is 0, the view range is
            // empty, or the engine reports no valid song.
            bool updateAvailable = deck != null && deck.IsFileLoaded
                && deck.Duration.TotalSeconds > 0 && viewRange.Range > 0 && Engine.IsSongLoadedAndIsValid;

            Playhead.Visibility = updateAvailable ? Visibility.Visible : Visibility.Hidden;
            if (updateAvailable)
            {
                // Update the playhead position
                double viewPercentage = (deck.Position.TotalSeconds - viewRange.Start) /
                                        viewRange.Range;

                Playhead.HorizontalAlignment = HorizontalAlignment.Left;
                var left = viewPercentage * WaveformRenderer.RenderSize.Width - 0.5 * Playhead.Width;
                Playhead.Margin = new Thickness(left, 0, 0, 0);
                // Also hidden when its left edge falls before the view. Positions past the right
                // edge still get a margin.
                Playhead.Visibility = left < 0 ? Visibility.Hidden : Visibility.Visible;

                // While playing, the label reads the engine's playback position. Otherwise it
                // reads the deck's position. It shows minutes and seconds only, so a track past
                // 59:59 wraps.
                TimeSpan time = Engine.MediaState == IxleLia.Audio.MediaState.Playing ? Engine.PlaybackPosition : deck.Position;
                PlayheadTimeLabel.Text = time.ToString(@"mm\:ss");
            }
        }

        /// <summary>
        /// Finds a Child.
        /// </summary>
        /// <typeparam name="T">Type of the child to find</typeparam>
        /// <param name="parent">The parent</param>
        /// <param name="childName">Name of the child</param>
        /// <returns></returns>
        private static T FindChild<T>(DependencyObject parent, string childName)
            where T : DependencyObject
        {
            // Confirm parent and childName are valid. 
            if (parent == null)
            {
                return null;
            }

            // Searches the tree depth first and returns the first match. Children of another type
            // are searched inside. A child of type T with a different name is searched inside too,
            // and with an empty name the first child of type T wins.
            T foundChild = null;
            int childrenCount = VisualTreeHelper.GetChildrenCount(parent);

            for (var i = 0; i < childrenCount; i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);

                // If the child is not of the request child type child
                if (!(child is T))
                {
                    // recursively drill down the tree
                    foundChild = FindChild<T>(child, childName);

                    // If the child is found, break so we do not overwrite the found child. 
                    if (foundChild != null)
                        break;
                }
                else if (!string.IsNullOrEmpty(childName))
                {
                    // If the child's name is set for search
                    var frameworkElement = child as FrameworkElement;
                    if (frameworkElement != null && frameworkElement.Name == childName)
                    {
                        // if the child's name is of the requested name
                        foundChild = (T)child;
                        break;
                    }
                    else
                    {
                        // recursively drill down the tree
                        foundChild = FindChild<T>(frameworkElement, childName);

                        // If the child is found, break so we do not overwrite the found child. 
                        if (foundChild != null)
                            break;
                    }
                }
                else
                {
                    // child element found.
                    foundChild = (T)child;
                    break;
                }
            }

            return foundChild;
        }

        private void StartAnimations()
        {
            // The frame handler and the range animations are always started and stopped together.
            CompositionTargetEx.FrameUpdating += HandleRendering;
            ViewRangeManager.BeginAnimations();
        }

        private void EndAnimations()
        {
            CompositionTargetEx.FrameUpdating -= HandleRendering;
            ViewRangeManager.EndAnimations();
        }

        /// <summary>
        /// Clamps the deck zoom level to the range 0 to MaxZoomLevel, then zooms the target range
        /// by the requested step around the current playback time, keeping at least
        /// ViewRangeMinimum.
        /// </summary>
        public void Zoom(double zoom)
        {
            if (!Deck.IsFileLoaded)
            {
                return;
            }

            ZoomLevel += zoom;

            if (ZoomLevel < 0)
            {
                ZoomLevel = 0;
            }
            else if (ZoomLevel > Deck.MaxZoomLevel)
            {
                ZoomLevel = Deck.MaxZoomLevel;
            }

            double timeFocus = GetCurrentTime();
            ViewRange targetViewRange = _targetViewRange.Zoom(zoom, timeFocus, ViewRangeMinimum);

            // Make sure the current time stamp is still partially in view - if not, use 50% as the center
            double tolerance = targetViewRange.Range * 0.0000001;
            if (timeFocus < (targetViewRange.Start - tolerance) ||
                timeFocus > (targetViewRange.End + tolerance))
            {
                // When playback time would fall outside the zoomed view, the zoom is done again
                // around the middle of the current target range.
                targetViewRange = _targetViewRange.Zoom(zoom, _targetViewRange.RelativePositionToTime(0.5), ViewRangeMinimum);
            }

            targetViewRange = ConstrainViewRange(targetViewRange);
            AnimateViewRangeTo(targetViewRange);
        }

        private void AddCuePoint()
        {
            // A cue is only added when a beat grid exists and there are fewer than 8 energy
            // segments. It is placed at the beat nearest the current deck position, splitting an
            // existing segment or adding a new one.
            if (SongStructure != null && SongStructure.BeatGrid != null && SongStructure.EnergySegments.Count < 8)
            {
                int currentNearestBeat = SongStructure.BeatGrid.FindBeatClosestToTime(Deck.Position.TotalSeconds, 0);
                SongStructure.SplitOrAddEnergySegment(currentNearestBeat);
            }

            // The message is published even when no segment was added, and carries the current
            // segment count, 0 without a song structure.
            _messenger.Publish(new CuePointAmountChangedMessage(SongStructure?.EnergySegments.Count ?? 0));
        }

        private void HandleMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!Deck.IsFileLoaded)
            {
                return;
            }

            // Each standard mouse wheel notch of 120 gives a zoom step of 0.6. Scrolling up zooms
            // in and scrolling down zooms out.
            double zoom = e.Delta / 200d;

            ZoomLevel += zoom;
            if (ZoomLevel < 0)
            {
                ZoomLevel = 0;
            }
            else if (ZoomLevel > Deck.MaxZoomLevel)
            {
                ZoomLevel = Deck.MaxZoomLevel;
            }

            // The zoom level has already changed at this point even if the renderer has no width
            // yet and the view range is left as it is.
            double width = WaveformRenderer.ActualWidth;
            if (width <= 0)
            {
                return;
            }
            // The zoom centres on the time under the mouse, read from the range shown on screen,
            // so that point stays put while zooming.
            double x = e.GetPosition(WaveformRenderer).X + 0.5;
            double zoomOrigin = ViewRangeManager.RenderedValue.PixelToTime(x, width);

            ViewRange targetViewRange = _targetViewRange.Zoom(zoom, zoomOrigin, ViewRangeMinimum);
            targetViewRange = ConstrainViewRange(targetViewRange);
            AnimateViewRangeTo(targetViewRange);
            base.OnMouseWheel(e);
        }

        private ViewRange ConstrainViewRange(ViewRange targetViewRange)
        {
            // Every new target goes through this, clipped by ViewRange.Clip to the track, from 0
            // to its logical end.
            return targetViewRange.Clip(0, Deck.LogicalEnd.TotalSeconds);
        }

        /// <summary>
        /// Jumps straight to the range. AnimateViewRangeTo instead lets the manager move toward it
        /// over time. Both update _targetViewRange, which later zoom and scroll steps start from.
        /// </summary>
        private void MoveViewRangeTo(ViewRange target)
        {
            _targetViewRange = target;
            ViewRangeManager.SkipToValue(target);
        }

        private void AnimateViewRangeTo(ViewRange target)
        {
            _targetViewRange = target;
            ViewRangeManager.Target = target;
        }

        public void ScrollToTime(double newPosition)
        {
            // Keeps the current target's width and moves its start to the given time in seconds,
            // then clips it to the track.
            ViewRange targetViewRange = new ViewRange(newPosition, newPosition + ViewRangeManager.Target.Range);
            targetViewRange = ConstrainViewRange(targetViewRange);
            AnimateViewRangeTo(targetViewRange);
        }

        private double GetCurrentTime()
        {
            // Uses the position expected at the next drawn frame, so auto-scrolling and zooming
            // line up with what will be on screen.
            return Deck.PositionAtNextRenderedFrame.TotalSeconds;
        }

        #region Commands

        public ICommand MoveToStartCommand => _commands.GetOrCreateCommand(() => MoveToStartCommand, () =>
        {
            // Snaps time 0 to the nearest beat, passing 0.5 to the snap. With no beat grid the
            // result is null and nothing happens.
            TimeSpan? closestBeat = SongStructure?.BeatGrid?.SnapTimeToNearestBeat(TimeSpan.FromSeconds(0), .5f);
            if (closestBeat != null)
            {
                Deck.Seek(closestBeat.Value);
            }
        });

        public ICommand PlayFromCommand => _commands.GetOrCreateCommand(() => PlayFromCommand, new Action<object>(param =>
        {
            // The command parameter must be a TimeSpan, or the cast throws.
            Engine.PlaybackPosition = (TimeSpan)param;
            Engine.Play();
        }));

        public ICommand PlayCommand => _commands.GetOrCreateCommand(() => PlayCommand, () =>
        {
            Engine.Play();
        });

        public ICommand TogglePlayState => _commands.GetOrCreateCommand(() => TogglePlayState, HandleTogglePlayState);

        public ICommand NextSongCommand => _commands.GetOrCreateCommand(() => NextSongCommand, () =>
        {
            Engine.NotifyNextSongRequested();
        });

        public ICommand NextCuePointCommand => _commands.GetOrCreateCommand(() => NextCuePointCommand, () =>
        {
            var currentPosition = Deck.Position.TotalSeconds;
            // Cue times are made nullable so that FirstOrDefault gives null when no cue is left. A
            // cue must start more than 1 s after the current position, so at 30.5 s a cue at 31.2
            // s is skipped.
            var nextCuePosition = SongStructure.EnergySegments
                ?.Select(p => (double?)SongStructure.BeatGrid.BeatToTime(p.StartBeat))
                ?.Where(p => currentPosition < p - 1)
                ?.OrderBy(p => p)
                ?.FirstOrDefault();
            if (nextCuePosition == null)
            {
                return;
            }

            Deck.Seek(nextCuePosition.Value);
            // The view is only moved when the cue is outside the target range and the deck is not
            // playing. During playback, auto-scroll follows the seek anyway.
            if (!Contains(_targetViewRange, nextCuePosition.Value) && !Deck.IsPlaying)
            {
                UpdateViewRange(nextCuePosition.Value);
            }
        });

        /// <summary>
        /// Half-open test: a position equal to the range's end counts as outside.
        /// </summary>
        public static bool Contains(ViewRange range, double position)
        {
            return range.Start <= position && position < range.End;
        }

        public ICommand PreviousCuePointCommand => _commands.GetOrCreateCommand(() => PreviousCuePointCommand, () =>
        {
            var currentPosition = Deck.Position.TotalSeconds;
            // A cue must start more than 0.2 s before the current position, so pressing just after
            // a cue goes back to the one before it. When none is earlier, FirstOrDefault gives 0
            // and the deck seeks to the start.
            var nextCuePosition = SongStructure.EnergySegments
                ?.Select(p => SongStructure.BeatGrid.BeatToTime(p.StartBeat))
                ?.Where(p => p + .2 < currentPosition)
                ?.OrderByDescending(p => p)
                ?.FirstOrDefault();
            double previousCuePosition = nextCuePosition.GetValueOrDefault();

            Deck.Seek(previousCuePosition);
            if (!Contains(_targetViewRange, previousCuePosition) && !Deck.IsPlaying)
            {
                UpdateViewRange(previousCuePosition);
            }
        });

        public ICommand PreviousSongCommand => _commands.GetOrCreateCommand(() => PreviousSongCommand, () =>
        {
            Engine.NotifyPreviousSongRequested();
        });

        public ICommand RefreshKeyCommand => _commands.GetOrCreateCommand(() => RefreshKeyCommand, () =>
        {
            // Assigns the same value again so the engine's SongSegments setter logic runs once
            // more.
            Engine.SongSegments = Engine.SongSegments;
        });

        public ICommand AddCuePointCommand => _commands.GetOrCreateCommand(() => AddCuePointCommand, AddCuePoint);

        public ICommand ZoomOutCommand => _commands.GetOrCreateCommand(() => ZoomOutCommand, () =>
        {
            Zoom(-ZoomIncrement);
        });

        public ICommand ZoomInCommand => _commands.GetOrCreateCommand(() => ZoomInCommand, () =>
        {
            Zoom(ZoomIncrement);
        });

        #endregion

        #region Command logic handlers

        private void HandleTogglePlayState()
        {
            // With a song loaded, playback is toggled. Otherwise the engine is only told that
            // playback was requested.
            if (Engine.IsSongLoaded)
            {
                Engine.TogglePlayState();
            }
            else
            {
                Engine.NotifyPlayRequested();
            }
        }

        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Copies the handler to a local first, so a listener removed on another thread between the
        /// check and the call cannot cause a null call.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
