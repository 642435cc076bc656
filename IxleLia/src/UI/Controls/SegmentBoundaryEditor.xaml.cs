using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Input;
using IxleLia.Models;
using IxleLia.Audio;
using IxleLia.Domain;
using Keyboard = System.Windows.Input.Keyboard;
using System.Collections.Generic;
using IxleLia.UI.ViewModels;
using MahApps.Metro.IconPacks;
using IxleLia.Framework.UI;

namespace IxleLia.UI.Controls
{
    public class SegmentBoundaryEditor : Canvas
    {
        public static readonly DependencyProperty ViewRangeProperty =
            DependencyProperty.Register("ViewRange", typeof(ViewRange), typeof(SegmentBoundaryEditor),
                new FrameworkPropertyMetadata(ViewRange.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty ViewRangeManagerProperty =
            DependencyProperty.Register("ViewRangeManager", typeof(ViewRangeAnimationManager), typeof(SegmentBoundaryEditor),
                (PropertyMetadata)null);

        public static readonly DependencyProperty SegmentBoundaryBrushProperty =
            DependencyProperty.Register("SegmentBoundaryBrush", typeof(Brush), typeof(SegmentBoundaryEditor),
                new PropertyMetadata((object)Brushes.White));

        public static readonly DependencyProperty SongStructureProperty =
            DependencyProperty.Register("SongStructure", typeof(EditableSongStructure), typeof(SegmentBoundaryEditor),
                new FrameworkPropertyMetadata((object)null, new PropertyChangedCallback(SegmentBoundaryEditor.HandleSongStructureChanged)));

        private const string AddCuePointContextMenuText = "Add Cue Point";
        /// <summary>
        /// The limit shown here must match the 8-segment check in OnPreviewMouseRightButtonDown.
        /// </summary>
        private static readonly string MaxCuePointsText = $"{AddCuePointContextMenuText} (Max 8)";
        private bool _isMouseDown;
        private double _cueDragStartBeat;
        private SegmentBoundary<EditableEnergySegment> _currentSegmentBoundary;
        private SegmentBoundary<EditableEnergySegment> _contextMenuSegmentBoundary;
        private EditableEnergySegment _segment;

        private bool CueDevMode => App.CueDevMode;

        private readonly ContextMenu _segmentBorderContextMenu;
        private MenuItem _addCueMenuItem;

        private readonly ContextMenu _segmentContextMenu;
        private readonly Button _playSegmentButton;
        private readonly Grid _segmentGrid;
        private readonly CommandHolder _commands = new CommandHolder();

        private double _rightButtonMouseDownLocation;
        private double _lastMouseXPosition;
        private double _lastMouseYPosition;

        public SegmentBoundaryEditor()
        {
            Focusable = true;
            Background = Brushes.Transparent;

            _segmentBorderContextMenu = new ContextMenu();
            _segmentBorderContextMenu.Items.Add(
                new MenuItem { Header = "Delete Cue Point", Command = DeleteSegmentBoundaryCommand });

            // Cue point dev menu
            if (CueDevMode)
            {
                _segmentBorderContextMenu.Items.Add(
                new MenuItem { Header = "Set Tempo From Distance", Command = SetTempoFromCueDistanceCommand });
            }

            _addCueMenuItem = new MenuItem { Header = AddCuePointContextMenuText, Command = SplitSegmentCommand, IsEnabled = false };

            _segmentContextMenu = new ContextMenu();
            _segmentContextMenu.Items.Add(
                _addCueMenuItem
            );

            // Cue point dev menu
            if (CueDevMode)
            {
                _segmentContextMenu.Items.Add(
                    new MenuItem { Header = "Set standard beat grid points", Command = SetStandardBeatGridPointsCommand });
            }

            _playSegmentButton = new Button
            {
                Command = PlaySegmentCommand,
                Content = "Play segment",
                Style = TryFindResource("PlaySegmentButton") as Style
            };

            _segmentGrid = new Grid()
            {
                Visibility = Visibility.Hidden,
                Background = new SolidColorBrush(Colors.Transparent)
            };

            var segmentButtonsCanvas = new Canvas() ;
            segmentButtonsCanvas.Children.Add(_playSegmentButton);
            _segmentGrid.Children.Add(segmentButtonsCanvas);

            Children.Add(_segmentGrid);

            // A theme change swaps the marker brushes looked up in DrawMarker, so the control is
            // redrawn.
            Loaded += (s, e) =>
            {
                App.ThemeService.PropertyChanged -= ThemeService_PropertyChanged;
                App.ThemeService.PropertyChanged += ThemeService_PropertyChanged;
                InvalidateVisual();
            };
            Unloaded += (s, e) => App.ThemeService.PropertyChanged -= ThemeService_PropertyChanged;
        }

        private void ThemeService_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(App.ThemeService.CurrentTheme))
            {
                InvalidateVisual();
            }
        }

        public EditableSongStructure SongStructure
        {
            get => (EditableSongStructure)GetValue(SongStructureProperty);
            set => SetValue(SongStructureProperty, value);
        }

        public Brush SegmentBoundaryBrush
        {
            get => (Brush)GetValue(SegmentBoundaryBrushProperty);
            set => SetValue(SegmentBoundaryBrushProperty, value);
        }

        public ViewRange ViewRange
        {
            get => (ViewRange)GetValue(ViewRangeProperty);
            set => SetValue(ViewRangeProperty, value);
        }

        public ViewRangeAnimationManager ViewRangeManager
        {
            get => (ViewRangeAnimationManager)GetValue(ViewRangeManagerProperty);
            set => SetValue(ViewRangeManagerProperty, value);
        }

        public ICommand DeleteSegmentBoundaryCommand =>
            _commands.GetOrCreateCommand(DeleteCurrentSegmentBoundary, nameof(DeleteSegmentBoundaryCommand));

        public ICommand SetTempoFromCueDistanceCommand =>
            _commands.GetOrCreateCommand(SetTempoFromCueDistance, nameof(SetTempoFromCueDistanceCommand));

        public ICommand SetStandardBeatGridPointsCommand =>
            _commands.GetOrCreateCommand(SetStandardBeatGridPoints, nameof(SetStandardBeatGridPointsCommand));

        public ICommand SplitSegmentCommand =>
            _commands.GetOrCreateCommand(SplitCurrentSegment, nameof(SplitSegmentCommand));

        public ICommand PlaySegmentCommand =>
            _commands.GetOrCreateCommand(PlayCurrentSegment, nameof(PlaySegmentCommand));

        private static void HandleSongStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler moves from the old structure to the new one so segment edits keep
            // triggering redraws.
            var @this = (SegmentBoundaryEditor)d;

            var oldValue = (EditableSongStructure)e.OldValue;

            if (oldValue != null)
            {
                oldValue.SegmentsChanged -= @this.HandleSegmentsChanged;
            }

            var newValue = (EditableSongStructure)e.NewValue;

            if (newValue != null)
            {
                newValue.SegmentsChanged += @this.HandleSegmentsChanged;
            }

            @this.InvalidateVisual();
        }

        private void HandleSegmentsChanged(object sender, EventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            base.OnQueryCursor(e);

            if (ViewRange == ViewRange.Empty)
                return;

            if (SongStructure != null)
            {
                CurrentSegmentBoundary = HitTestSegmentBoundary(e.GetPosition(this).X);
            }

            // Only boundaries with a right segment can be dragged, so only they get the resize
            // cursor.
            if (CurrentSegmentBoundary != null && CurrentSegmentBoundary.HasRight)
            {
                e.Cursor = Cursors.SizeWE;
            }
            else
            {
                e.Cursor = Cursors.Arrow;
            }

            e.Handled = true;
        }

        protected PreparationDeck Deck => PreparationDeck.Instance;
        protected SongAudioViewModel ViewModel => DataContext as SongAudioViewModel;

        /// <summary>
        /// Time tolerance in seconds, tighter as zoom increases. A result of 0 disables this check,
        /// and only the 3-pixel limit in HitTestSegmentBoundary applies. That includes zoom levels
        /// of exactly 1 or 2.
        /// </summary>
        private double GetDistanceTolerance()
        {
            if (Deck.ZoomLevel == 0)
            {
                return 0;
            }
            if (Deck.ZoomLevel > 0 && Deck.ZoomLevel < 1)
            {
                return 0.5;
            }
            if (Deck.ZoomLevel > 1 && Deck.ZoomLevel < 2)
            {
                return 0.25;
            }
            if (Deck.ZoomLevel > 2)
            {
                return 0.1;
            }

            return 0;
        }

        public SegmentBoundary<EditableEnergySegment> CurrentSegmentBoundary
        {
            get => _currentSegmentBoundary;
            // While a drag is active, writes are ignored so hover and hit tests cannot swap the
            // dragged boundary mid-drag. EndDrag clears _isMouseDown before nulling this for that
            // reason.
            set
            {
                if (!_isMouseDown)
                {
                    _currentSegmentBoundary = value;
                }
            }
        }

        public SegmentBoundary<EditableEnergySegment> ContextMenuSegmentBoundary
        {
            get => _contextMenuSegmentBoundary;
            set => _contextMenuSegmentBoundary = value;
        }

        private static bool IsControlKeyDown => Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _segmentGrid.Visibility = Visibility.Hidden;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var originalScalingFactor = 8;
            var minAmount = 0.5;
            var maxAmount = 16.0;
            if (CueDevMode)
            {
                originalScalingFactor = 4;
                minAmount = 0.25;
            }
            _lastMouseXPosition = e.GetPosition(this).X;
            _lastMouseYPosition = e.GetPosition(this).Y;
            PositionSegmentButtons(_lastMouseXPosition, _lastMouseYPosition);
            if (_isMouseDown && CurrentSegmentBoundary != null)
            {
                var beatGrid = SongStructure.BeatGrid;

                var startBeat = _cueDragStartBeat;
                // In dev mode, snapping is measured from the start of the left segment, so its
                // length becomes a multiple of the step rather than the move distance.
                if (CueDevMode && CurrentSegmentBoundary.HasLeft)
                {
                    startBeat = CurrentSegmentBoundary.Left.StartBeat;                    
                }

                var dragTime = ViewRange.PixelToTime(e.GetPosition(this).X, this.ActualWidth);
                var dragBeat = beatGrid.GetNormalizedBeatPosition(dragTime);

                // Fall back to 1 px when the beat maps to zero or negative width. This keeps the
                // division and logarithm below finite.
                double beatWidthPixels = 1.0;

                var beatStartPixel = ViewRange.TimeToPixel(beatGrid.BeatToTime(startBeat), this.ActualWidth);
                var beatEndPixel = ViewRange.TimeToPixel(beatGrid.BeatToTime(startBeat + 1), this.ActualWidth);

                if (beatEndPixel > beatStartPixel)
                {
                    beatWidthPixels = beatEndPixel - beatStartPixel;
                }

                // Pick the snap step as the power of two in beats whose on-screen width is at
                // least originalScalingFactor pixels. With 8 px and a beat 3 px wide, log2(8/3) is
                // about 1.42, which rounds up to 2, so the step is 4 beats. With a beat 20 px
                // wide, log2(0.4) is about -1.32, which rounds up to -1, so the step is 0.5 beats.
                var scalingFactor = Math.Log(originalScalingFactor / beatWidthPixels) / Math.Log(2);
                var normalScalingFactor = Math.Pow(2, Math.Ceiling(scalingFactor));
                // Keep the step within [minAmount, maxAmount] so that extreme zoom levels still
                // snap to a usable beat fraction.
                normalScalingFactor = Math.Min(Math.Max(normalScalingFactor, minAmount), maxAmount);
                var scale = true;
                if (CueDevMode)
                {
                    // In dev mode, holding Shift drops snapping and the boundary follows the raw
                    // pointer beat.
                    if (Keyboard.IsKeyDown(Key.LeftShift) || Keyboard.IsKeyDown(Key.RightShift))
                    {
                        scale = false;
                    }
                }

                if (scale)
                {
                    // Round relative to startBeat rather than beat zero, so the dragged boundary
                    // lands on whole steps measured from the drag origin (or from the left
                    // segment's start in dev mode).
                    dragBeat = Math.Round((dragBeat - startBeat) / normalScalingFactor) * normalScalingFactor + startBeat;
                }

                SongStructure.MoveSegmentBoundary(CurrentSegmentBoundary, dragBeat);
            }
        }

        private void PositionSegmentButtons(double xPosition, double yPosition)
        {
            if (ViewRange == ViewRange.Empty)
            {
                _segmentGrid.Visibility = Visibility.Hidden;
                return;
            }

            var bottomOfEditor = 0 + ActualHeight;
            if (yPosition >= 0 && yPosition <= bottomOfEditor)
            {
                var clickTime = ViewRange.PixelToTime(xPosition, this.ActualWidth);

                // A pointer time of exactly 0 is treated as nothing to show, and the segment
                // overlay keeps its previous state.
                if (clickTime != 0 && SongStructure != null)
                {
                    _segment = SongStructure.GetEnergySegmentContainingBeat(SongStructure.BeatGrid.GetNormalizedBeatPosition(clickTime));

                    CurrentSegmentBoundary = HitTestSegmentBoundary(xPosition);

                    // The play overlay is hidden while over a boundary so it does not cover the
                    // drag handle.
                    if (CurrentSegmentBoundary != null || _segment == null)
                    {
                        _segmentGrid.Visibility = Visibility.Hidden;
                        return;
                    }

                    _segmentGrid.Visibility = Visibility.Visible;

                    var rightX = SongStructure.BeatGrid.BeatToTime(_segment.EndBeat);
                    var rightPosition = Math.Round(this.ViewRange.TimeToPixel(rightX, this.ActualWidth));

                    var leftX = SongStructure.BeatGrid.BeatToTime(_segment.StartBeat);
                    var leftPosition = Math.Round(this.ViewRange.TimeToPixel(leftX, this.ActualWidth));

                    // The overlay is widened by one pixel on the left to cover the marker line
                    // drawn at pixel - 1.
                    Canvas.SetLeft(_segmentGrid, leftPosition - 1);
                    _segmentGrid.Width = rightPosition - leftPosition + 1;
                    _segmentGrid.Height = ActualHeight;
                    Canvas.SetTop(_playSegmentButton, ActualHeight / 2 - _playSegmentButton.ActualHeight / 2);

                    Canvas.SetLeft(_playSegmentButton, 0);
                }
            }
            else
            {
                _segmentGrid.Visibility = Visibility.Hidden;
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            EndDrag();
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (_isMouseDown)
            {
                // Releasing capture raises OnLostMouseCapture, which already ends the drag through
                // EndDrag. The call below is then a no-op.
                ReleaseMouseCapture();
                EndDrag();
                _isMouseDown = false;
                e.Handled = true;
            }

            Focus();
        }

        private void EndDrag()
        {
            if (_isMouseDown)
            {
                // Runs only when a drag is active. This lets OnLostMouseCapture and the button-up
                // handler both call it without closing the interactive edit twice.
                SongStructure.EndInteractiveEdit();
                _isMouseDown = false;
                CurrentSegmentBoundary = null;
            }
        }

        private void DeleteCurrentSegmentBoundary()
        {
            if (ContextMenuSegmentBoundary == null || SongStructure == null)
            {
                return;
            }

            SongStructure.RemoveSegmentBoundary(ContextMenuSegmentBoundary);
        }

        /// <summary>
        /// This is an async void command handler, so exceptions from the awaited saves are not
        /// returned to the caller.
        /// </summary>
        private async void SetTempoFromCueDistance()
        {
            if (ContextMenuSegmentBoundary == null || SongStructure == null)
            {
                return;
            }

            if (!ContextMenuSegmentBoundary.HasLeft)
            {
                return;
            }

            var distanceInBeats = ContextMenuSegmentBoundary.Left.EndBeat - ContextMenuSegmentBoundary.Left.StartBeat;
            if (distanceInBeats <= .0)
                return;

            // The left segment is taken to span four beats at the corrected tempo. A 5-beat span
            // gives ratio 0.8, and the tempo is multiplied by that ratio.
            var beatTo = 4.0;
            var ratio = beatTo / distanceInBeats;

            // Each check pulls the ratio onto an exact simple fraction when it lies within 0.005
            // of it. This keeps small placement errors from skewing the new tempo. Later checks
            // win if two ranges overlap.
            if (Math.Abs(ratio - 2.0 / 3) < .005)
            {
                ratio = 2.0 / 3;
            }
            if (Math.Abs(ratio - 3.0 / 4) < .005)
            {
                ratio = 3.0 / 4;
            }
            if (Math.Abs(ratio - 4.0 / 5) < .005)
            {
                ratio = 4.0 / 5;
            }
            if (Math.Abs(ratio - 3.0 / 5) < .005)
            {
                ratio = 3.0 / 5;
            }
            if (Math.Abs(ratio - 6.0 / 4) < .005)
            {
                ratio = 6.0 / 4;
            }
            if (Math.Abs(ratio - 8.0 / 6) < .005)
            {
                ratio = 8.0 / 6;
            }
            if (Math.Abs(ratio - 5.0 / 4) < .005)
            {
                ratio = 5.0 / 4;
            }
            if (Math.Abs(ratio - 5.0 / 3) < .005)
            {
                ratio = 5.0 / 3;
            }

            var newBeatList = new List<double>();
            var newStartBeat = ContextMenuSegmentBoundary.Left.EndBeat;
            var currentBeatPosition = SongStructure.BeatGrid.GetNormalizedBeatPosition(0);
            // Shift the grid origin so the left segment's end beat falls exactly on a whole beat
            // of the new grid. New beats are 1/ratio old beats apart.
            currentBeatPosition = (Math.Round((currentBeatPosition - newStartBeat) * ratio) / ratio) + newStartBeat;
            // The loop has no bound and stops only after adding the first beat past the old grid's
            // LastBeat, so the new grid always reaches past the old one by one beat.
            for (int i = 0;; ++i)
            {
                var fractionalBeatPosition = currentBeatPosition + i / ratio;
                var currentBeatTime = SongStructure.BeatGrid.GetTimeAtNormalizedBeatPosition(fractionalBeatPosition);
                newBeatList.Add(currentBeatTime);
                if (currentBeatTime > SongStructure.BeatGrid.LastBeat)
                {
                    break;
                }
            }
            var newBeatGrid = new BeatGrid(newBeatList);

            var songID = ViewModel.CurrentSong.ID;
            var songStructure = ViewModel.CollectionManager.GetSongStructure(songID);
            if (songStructure == null)
            {
                return;
            }

            for (var i = 0; i < songStructure.EnergySegments.Count; ++i)
            {
                var segment = songStructure.EnergySegments[i];
                // Re-snap every stored segment edge to the nearest quarter beat of the new grid so
                // that the cues stay on the corrected grid.
                segment.StartTime = TimeSpan.FromSeconds(newBeatGrid.GetTimeAtNormalizedBeatPosition(Math.Round(newBeatGrid.GetNormalizedBeatPosition(segment.StartTime.TotalSeconds) * 4) / 4));
                segment.EndTime = TimeSpan.FromSeconds(newBeatGrid.GetTimeAtNormalizedBeatPosition(Math.Round(newBeatGrid.GetNormalizedBeatPosition(segment.EndTime.TotalSeconds) * 4) / 4));
            }

            // The structure is saved before the tempo update, and the current song is reloaded
            // only after both awaits complete.
            await ViewModel.CollectionManager.UpdateSongStructure(songID, songStructure);
            await ViewModel.CollectionManager.UpdateSongAsync(songID, s => s.Tempo = s.Tempo * ratio);
            ViewModel.UpdateCurrentSong(songID);
        }

        private void SetStandardBeatGridPoints()
        {
            if (SongStructure == null || SongStructure.BeatGrid == null || SongStructure.EnergySegments.Count == 0)
            {
                return;
            }

            // Reading index 0 assumes at least one segment exists.
            var first = SongStructure.EnergySegments[0].StartBeat;

            // Walk backwards, merging away every boundary except the first segment's start. This
            // leaves one segment before the preset cues are added.
            for (var i = SongStructure.EnergySegments.Count - 1; i >= 1; --i)
            {
                var closestTo = SongStructure.EnergySegments[i].StartBeat;
                var closestBoundary = SongStructure.GetClosestEnergySegmentBoundary(closestTo);

                if (closestBoundary != null)
                {
                    SongStructure.MergeOrDeleteSegments(closestBoundary);
                }
            }

            // Preset layout: cues at 1, 4 and 16 beats after the first cue.
            SongStructure.SplitOrAddEnergySegment(first + 1);
            SongStructure.SplitOrAddEnergySegment(first + 4);
            SongStructure.SplitOrAddEnergySegment(first + 16);

            CurrentSegmentBoundary = null;
        }

        private void SplitCurrentSegment()
        {
            if (SongStructure != null && SongStructure.BeatGrid != null)
            {
                // The beat is taken from the right-button press position saved before the menu
                // opened, not from the current pointer. A negative result means no beat was found.
                var beat = SongStructure.BeatGrid.FindBeatClosestToTime(_rightButtonMouseDownLocation, 0);

                if (beat >= 0)
                {
                    ViewModel.SongStructure.SplitOrAddEnergySegment(beat);
                }                    
            }
        }

        private void PlayCurrentSegment()
        {
            ViewModel.PlaySegment(_segment);
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);

            if (ViewRange == ViewRange.Empty)
                return;

            if (SongStructure != null)
            {
                CurrentSegmentBoundary = HitTestSegmentBoundary(e.GetPosition(this).X);

                if (CurrentSegmentBoundary != null && CurrentSegmentBoundary.HasRight)
                {
                    // Ctrl-click on a boundary merges the two segments instead of starting a drag.
                    if (IsControlKeyDown)
                    {
                        SongStructure.MergeOrDeleteSegments(CurrentSegmentBoundary);

                        CurrentSegmentBoundary = null;
                    }
                    else
                    {
                        _isMouseDown = true;

                        // Remember the boundary's beat at drag start; snapping in OnMouseMove is
                        // measured from it.
                        _cueDragStartBeat = CurrentSegmentBoundary.GetBoundaryBeat();
                        SongStructure.BeginInteractiveEdit();

                        CaptureMouse();
                    }

                    e.Handled = true;
                }
                else if (IsControlKeyDown)
                {

                    var hitTime = ViewRange.PixelToTime(e.GetPosition(this).X, ActualWidth);

                    ViewModel.SongStructure.SplitOrAddEnergySegment(SongStructure.BeatGrid.GetNormalizedBeatPosition(hitTime));

                    e.Handled = true;
                }
            }
        }

        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);

            Focus();

            if (ViewRange == ViewRange.Empty)
                return;

            if (SongStructure != null && SongStructure.EnergySegments != null && SongStructure.BeatGrid != null)
            {

                _rightButtonMouseDownLocation = ViewRange.PixelToTime(e.GetPosition(this).X, ActualWidth);

                ContextMenuSegmentBoundary = HitTestSegmentBoundary(e.GetPosition(this).X);
                // Keep the hovered boundary in step with the menu target. If a drag is still
                // active, this write is ignored.
                CurrentSegmentBoundary = ContextMenuSegmentBoundary;

                if (ContextMenuSegmentBoundary != null)
                {
                    // The border menu opens only for boundaries with a left segment. A hit on the
                    // first boundary opens neither menu.
                    if (ContextMenuSegmentBoundary.HasLeft)
                    {
                        _segmentBorderContextMenu.CaptureMouse();
                        _segmentBorderContextMenu.IsOpen = true;
                    }

                }
                else
                {
                    _segmentContextMenu.CaptureMouse();
                    _segmentContextMenu.IsOpen = true;
                }

                // At most 8 segments. The add item is disabled and relabelled once the count
                // reaches that limit.
                var enableAddCue = SongStructure.EnergySegments.Count < 8;
                _addCueMenuItem.IsEnabled = enableAddCue;
                _addCueMenuItem.Header = enableAddCue ? AddCuePointContextMenuText : MaxCuePointsText;
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);

            if (SongStructure == null || ViewRange == ViewRange.Empty || !SongStructure.EnergySegments.Any())
            {
                _segmentGrid.Visibility = Visibility.Hidden;
                return;
            }

            var beatGrid = SongStructure.BeatGrid;

            int firstBeatIndex = beatGrid.FindBeatClosestToTime(ViewRange.Start, 0);
            int lastBeatIndex = beatGrid.FindBeatClosestToTime(ViewRange.End, 0);

            // The half-pixel guidelines snap the 2–3 px marker lines to device pixels.
            drawingContext.PushGuidelineSet(new GuidelineSet(new double[] { 0.5 }, new double[] { 0.5 }));

            var lastBeat = 0.0;

            foreach (var segment in SongStructure.EnergySegments)
            {
                bool isFirst = SongStructure.EnergySegments.IndexOf(segment) == 0;

                var leftX = beatGrid.BeatToTime(segment.StartBeat);
                var rightX = beatGrid.BeatToTime(segment.EndBeat);

                var leftPosition = ViewRange.TimeToPixel(leftX, ActualWidth);
                var rightPosition = Math.Round(ViewRange.TimeToPixel(rightX, ActualWidth));

                // Computed before the visibility check so that off-screen segments still advance
                // lastBeat. The first segment's distance is measured from beat 0.
                var distFromLast = segment.StartBeat - lastBeat;
                lastBeat = segment.StartBeat;

                // Skip segments wholly outside the visible beat range. Beat indices from the grid
                // are compared with segment beats directly.
                if (segment.EndBeat < firstBeatIndex || segment.StartBeat > lastBeatIndex)
                    continue;

                DrawMarker(drawingContext, leftPosition, segment, rightPosition - leftPosition, isFirst, SongStructure.EnergySegments.IndexOf(segment), distFromLast);
            }

            // Rendering follows segment changes, so the play button is re-placed to match the new
            // layout.
            PositionSegmentButtons(Mouse.GetPosition(this).X, Mouse.GetPosition(this).Y);
        }

        private void DrawMarker(DrawingContext drawingContext, double pixel, EditableEnergySegment segment, double segmentWidth, bool isFirstSegment, int segmentIndex, double distanceFromLastBeat)
        {
            var markerColorBrush = TryFindResource("ThemeBrush_WaveformCuePointMarkerColor") as SolidColorBrush;
            var linePen = new Pen(markerColorBrush, isFirstSegment ? 3 : 2);
            linePen.Freeze();

            var padding = 2.0;
            var baseWidth = 50 - padding * 2.0;
            var baseHeight = 15;

            // Calculate path data
            var outlinePath = new StreamGeometry();
            // The marker label is drawn only if the whole tab fits before the right edge.
            // Otherwise only the line is drawn, from the top.
            var showText = (pixel + baseWidth + padding * 2.0) < ActualWidth;

            var showDevText = CueDevMode;
            var devTextMidHeight = 17;
            var devTextWidth = 46 - padding * 2.0;
            var devTextHeight = 10;

            // The line starts below the label tab when a tab is drawn, so the two do not overlap.
            var textHeight =  (showText ? padding * 2.0 + baseHeight : 0.0);
            // Draw the line
            drawingContext.DrawLine(linePen, new Point(pixel - 1, textHeight), new Point(pixel - 1, ActualHeight));

            if (!showText)
                return;

            using (var pathContext = outlinePath.Open())
            {
                // The figure is filled only when the theme brush resolved.
                pathContext.BeginFigure(new Point(pixel - 1, padding), markerColorBrush != null, true);
                // topleft

                pathContext.ArcTo(new Point((pixel - 1) + padding, 0), new Size(padding, padding), 90, false, SweepDirection.Clockwise, true, true);
                pathContext.LineTo(new Point((pixel -1) + padding + baseWidth, 0), true, true);
                // topright
                pathContext.ArcTo(new Point((pixel -1) + padding * 2.0 + baseWidth, padding), new Size(padding, padding), 90, false, SweepDirection.Clockwise, true, true);
                pathContext.LineTo(new Point((pixel - 1) + padding * 2.0 + baseWidth, padding + baseHeight), true, true);

                // bottomright
                pathContext.ArcTo(new Point((pixel - 1) + padding + baseWidth, padding * 2.0 + baseHeight), new Size(padding, padding), 90, false, SweepDirection.Clockwise, true, true);
                pathContext.LineTo(new Point((pixel - 1), padding * 2.0 + baseHeight), true, true);

                if (showDevText)
                {
                    // extended area for debug text
                    pathContext.BeginFigure(new Point(pixel - 1, padding + devTextMidHeight), markerColorBrush != null, true);
                    pathContext.ArcTo(new Point((pixel - 1) + padding, devTextMidHeight), new Size(padding, padding), 90, false, SweepDirection.Clockwise, true, true);
                    pathContext.LineTo(new Point((pixel - 1) + padding + devTextWidth, devTextMidHeight), true, true);

                    // topright
                    pathContext.ArcTo(new Point((pixel - 1) + padding * 2.0 + devTextWidth, padding + devTextMidHeight), new Size(padding, padding), 90, false, SweepDirection.Clockwise, true, true);
                    pathContext.LineTo(new Point((pixel - 1) + padding * 2.0 + devTextWidth, padding + devTextHeight+ devTextMidHeight), true, true);

                    // bottomright
                    pathContext.ArcTo(new Point((pixel - 1) + padding + devTextWidth, padding * 2.0 + devTextHeight+ devTextMidHeight), new Size(padding, padding), 90, false, SweepDirection.Clockwise, true, true);
                    pathContext.LineTo(new Point((pixel - 1), padding * 2.0 + devTextHeight+ devTextMidHeight), true, true);


                }

                pathContext.Close();
            }


            // Draw the path
            drawingContext.DrawGeometry(markerColorBrush, linePen, outlinePath);

            // Draw the text
            var segmentText = $"CUE {segmentIndex + 1}";
            // The signed beat distance from the previous cue is shown with two decimals. It
            // appears only in dev mode.
            var segmentTextSecondary = $"{(distanceFromLastBeat >= 0 ? "+" : "-")}{Math.Abs(distanceFromLastBeat).ToString("0.00")}";
            var markerTextColorBrush = TryFindResource("ThemeBrush_WaveformCuePointMarkerTextColor") as SolidColorBrush;
            var typeface = new Typeface(TryFindResource("Font_Regular") as FontFamily ?? new FontFamily("Verdana"), FontStyles.Normal, FontWeights.Normal, FontStretches.Normal);
            var formattedText = new FormattedText(
                segmentText,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                14,
                markerTextColorBrush) { MaxLineCount = 1, MaxTextWidth = Math.Max(1, segmentWidth - 15.0), Trimming = TextTrimming.CharacterEllipsis };

            drawingContext.DrawText(formattedText, new Point(pixel + 5, 0));

            if (showDevText)
            {
                formattedText = new FormattedText(
                segmentTextSecondary,
                CultureInfo.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface,
                11,
                markerTextColorBrush)
                { MaxLineCount = 1, MaxTextWidth = Math.Max(1.0, segmentWidth - 15.0), Trimming = TextTrimming.None };

                drawingContext.DrawText(formattedText, new Point(pixel + 5, 15));
            }
        }

        private SegmentBoundary<EditableEnergySegment> HitTestSegmentBoundary(double mouseX)
        {
            if (SongStructure == null || ActualWidth <= 0.0)
            {
                return null;
            }

            var time = ViewRange.PixelToTime(mouseX, ActualWidth);
            var distanceTolerance = GetDistanceTolerance();
            var segmentBeat = SongStructure.BeatGrid.GetNormalizedBeatPosition(time);
            var segmentBoundary = SongStructure.GetClosestEnergySegmentBoundary(segmentBeat);

            if (segmentBoundary == null)
            {
                return segmentBoundary;
            }

            var boundaryTime = SongStructure.BeatGrid.GetTimeAtNormalizedBeatPosition(segmentBoundary.GetBoundaryBeat());
            // Clamp the boundary time into the playable range so boundaries at or past the end can
            // still be hit near the edge.
            boundaryTime = Math.Min(Math.Max(boundaryTime, 0), ViewModel.Deck.LogicalEnd.TotalSeconds);

            if (distanceTolerance > 0 && Math.Abs(boundaryTime - time) > distanceTolerance)
            {
                return null;
            }

            // A hit must also lie within 3 pixels' worth of time of the boundary, at whatever zoom
            // is shown.
            var maxDistance = ViewRange.GetSecondsPerPixel(ActualWidth) * 3;

            if (Math.Abs(boundaryTime - time) > maxDistance)
            {
                return null;
            }

            return segmentBoundary;
        }
    }
}
