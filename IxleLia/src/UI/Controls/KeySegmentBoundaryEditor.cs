using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using IxleLia.Audio;
using IxleLia.Models;
using IxleLia.UI.ViewModels;
using System;

namespace IxleLia.UI.Controls
{
	/// <summary>
	/// A lightweight control that allows the user to use the mouse to edit the boundaries between song segments.
	/// </summary>
	public class KeySegmentBoundaryEditor : FrameworkElement
	{
		#region Constructors
		/// <summary>
		/// Hosts mouse editing of key segment boundaries over a waveform. Most handlers return
		/// early while ViewRange is Empty, since no pixel-to-time mapping exists then.
		/// </summary>
		public KeySegmentBoundaryEditor()
		{
			// Needs to be focusable so the right-button handler and the left-button-up handler can
			// take keyboard focus.
			Focusable = true;
		}
		#endregion

		#region Properties
		#region SongStructure

		/// <summary>
		/// Identifies the SongStructure dependency property.
		/// </summary>
		public static readonly DependencyProperty SongStructureProperty =
			DependencyProperty.Register(nameof(SongStructure), typeof(EditableSongStructure), typeof(KeySegmentBoundaryEditor),
			new FrameworkPropertyMetadata(null, HandleSongStructureChanged));

		public EditableSongStructure SongStructure
		{
			get { return (EditableSongStructure)GetValue(SongStructureProperty); }
			set { SetValue(SongStructureProperty, value); }
		}
		#endregion

		#region ViewRange

		/// <summary>
		/// Identifies the ViewRange dependency property.
		/// </summary>
		public static readonly DependencyProperty ViewRangeProperty =
			DependencyProperty.Register("ViewRange", typeof(ViewRange), typeof(KeySegmentBoundaryEditor),
			new FrameworkPropertyMetadata(ViewRange.Empty, FrameworkPropertyMetadataOptions.AffectsRender));

		public ViewRange ViewRange
		{
			get { return (ViewRange)GetValue(ViewRangeProperty); }
			set { SetValue(ViewRangeProperty, value); }
		}
		#endregion
		#endregion

		#region Dependency Property Change Handlers
		/// <summary>
		/// Moves the SegmentsChanged subscription from the old structure to the new one, so a
		/// replaced structure no longer triggers redraws of this control.
		/// </summary>
		private static void HandleSongStructureChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var boundaryEditor = (KeySegmentBoundaryEditor)d;

			var oldValue = (EditableSongStructure) e.OldValue;
			if (oldValue != null)
			{
				oldValue.SegmentsChanged -= boundaryEditor.HandleSegmentsChanged;
			}

			var newValue = (EditableSongStructure) e.NewValue;
			if (newValue != null)
			{
				newValue.SegmentsChanged += boundaryEditor.HandleSegmentsChanged;
			}
		}
		private void HandleSegmentsChanged(object? sender, EventArgs e)
		{
			InvalidateVisual();
		}
		#endregion

		#region Overrides
		/// <summary>
		/// Recomputes the boundary under the pointer on every cursor query and stores it in
		/// CurrentSegmentBoundary. A later click therefore starts from the boundary found here
		/// unless the click handler overwrites it.
		/// </summary>
		protected override void OnQueryCursor(QueryCursorEventArgs e)
		{
			base.OnQueryCursor(e);

			if (ViewRange == ViewRange.Empty)
			{
				return;
			}

			double timeAtMousePosition = ViewRange
				.PixelToTime(e.GetPosition(this).X, ActualWidth);

			if (SongStructure != null)
			{
				// With tolerance 0 at zoom level 0, only a beat at the exact time may match,
				// depending on FindBeatClosestToTime.
				_mouseDownBeat = SongStructure.BeatGrid.FindBeatClosestToTime(timeAtMousePosition, GetDistanceTolerance());
				CurrentSegmentBoundary = SongStructure.GetKeySegmentBoundaryCloseTo(_mouseDownBeat, Deck.ZoomLevel);
			}

			// Set the cursor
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
		/// <summary>
		/// Returns null away from boundaries so the click falls through to elements underneath.
		/// With Ctrl held, the whole surface is hit so Ctrl+click can split a segment anywhere.
		/// </summary>
		protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters)
		{
			if (SongStructure == null)
			{
				return null;
			}

			if (IsControlKeyDown())
			{
				return new PointHitTestResult(this, hitTestParameters.HitPoint);
			}

			// Same calculations as in OnPreviewMouseLeftButtonDown and OnQueryCursor
			double timeAtMousePosition = ViewRange.PixelToTime(hitTestParameters.HitPoint.X, ActualWidth);
			int mouseDownBeat = SongStructure.BeatGrid.FindBeatClosestToTime(timeAtMousePosition, GetDistanceTolerance());
			SegmentBoundary<EditableKeySegment>? nearestSegmentBoundary = SongStructure.GetKeySegmentBoundaryCloseTo(mouseDownBeat, Deck.ZoomLevel);

			if (nearestSegmentBoundary == null)
			{
				return null;
			}

			return new PointHitTestResult(this, hitTestParameters.HitPoint);
		}
		
		/// <summary>
		/// Snap tolerance shrinks as zoom grows: 0.5 below zoom 1, 0.25 between 1 and 2, 0.1 above
		/// 2. Zoom levels of exactly 1 or 2, and negative ones, match no branch and get 0.0.
		/// </summary>
		private double GetDistanceTolerance()
		{
			if (Deck.ZoomLevel == 0)
			{
				return 0.0;
			}
			else if (Deck.ZoomLevel > 0 && Deck.ZoomLevel < 1)
			{
				return 0.5;
			}
			else if (Deck.ZoomLevel > 1 && Deck.ZoomLevel < 2)
			{
				return 0.25;
			}
			else if (Deck.ZoomLevel > 2)
			{
				return 0.1; // will capture just when near the beat if zoom is above 2.0
			}

			return 0.0;
		}

		/// <summary>
		/// Uses the time saved on right-button down, not the current pointer, so the target stays
		/// the boundary under the original click.
		/// </summary>
		private void DeleteCurrentSegmentBoundary()
		{
			if (CurrentSegmentBoundary == null && SongStructure != null)
			{
				// NOTE have to recalculate this because the state is reset
				_mouseDownBeat = SongStructure.BeatGrid.FindBeatClosestToTime(_rightButtonMouseDownLocation, GetDistanceTolerance());
				CurrentSegmentBoundary = SongStructure.GetKeySegmentBoundaryCloseTo(_mouseDownBeat, Deck.ZoomLevel);
			}

			if (SongStructure != null) 
			{
				// CurrentSegmentBoundary can still be null here when no boundary lies near the
				// saved time.
				SongStructure.RemoveSegmentBoundary(CurrentSegmentBoundary!);
			}
		}

		private void DeleteCurrentSegment()
		{
			SongStructure.RemoveSegment(_segment);
		}

		private void PlayCurrentSegment()
		{
			(DataContext as SongAudioViewModel)!.PlaySegment(_segment);
		}

		/// <summary>
		/// Preview stage, so the editor acts before child or underlying elements see the click.
		/// Ctrl+click on a boundary merges or deletes it. A plain click starts a drag. Ctrl+click
		/// elsewhere splits or adds a key segment.
		/// </summary>
		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseLeftButtonDown(e);

			if (ViewRange == ViewRange.Empty)
			{
				return;
			}

			double timeAtMousePosition = ViewRange.PixelToTime(e.GetPosition(this).X, ActualWidth);

			if (SongStructure != null) 
			{
				_mouseDownBeat = SongStructure.BeatGrid.FindBeatClosestToTime(timeAtMousePosition, GetDistanceTolerance());
				CurrentSegmentBoundary = SongStructure.GetKeySegmentBoundaryCloseTo(_mouseDownBeat, Deck.ZoomLevel);

				// If we have a current segment boundary, we either drag or delete it
				if (CurrentSegmentBoundary != null && CurrentSegmentBoundary.HasRight)
				{
					if (IsControlKeyDown())
					{
						SongStructure.MergeOrDeleteSegments(CurrentSegmentBoundary!);
						// Cleared straight after the merge so later handlers do not act on a
						// boundary that may no longer exist.
						CurrentSegmentBoundary = null;
					}
					else
					{
						// Must be set before CaptureMouse. From then on the CurrentSegmentBoundary
						// setter ignores writes, which keeps the dragged boundary fixed.
						_isMouseDown = true;

						// A boundary can be moved in place and then moved back to its original position.  
						// Save song structure data only when moving has actually occurred.
						SongStructure.BeginInteractiveEdit();

						// Capture the mouse to start editing
						CaptureMouse();
					}

					e.Handled = true;
				}
                else if (IsControlKeyDown())
                {
					// Add key boundary if we are in the middle of a segment
					ViewModel.SongStructure.SplitOrAddKeySegment(_mouseDownBeat);

					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Saves the click time and the nearest boundary for DeleteCurrentSegmentBoundary. Focus is
		/// taken first, even when ViewRange is Empty.
		/// </summary>
		protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
		{
			base.OnPreviewMouseRightButtonDown(e);

			Focus();

			if (ViewRange == ViewRange.Empty)
			{
				return;
			}

			if (SongStructure != null && SongStructure.KeySegments != null && SongStructure.BeatGrid != null)
			{
				_rightButtonMouseDownLocation = ViewRange
					.PixelToTime(e.GetPosition(this).X, ActualWidth);
				_mouseDownBeat = SongStructure.BeatGrid.FindBeatClosestToTime(_rightButtonMouseDownLocation, GetDistanceTolerance());
				CurrentSegmentBoundary = SongStructure.GetKeySegmentBoundaryCloseTo(_mouseDownBeat, Deck.ZoomLevel);
			}
		}

		#endregion

		#region Private Properties
		protected PreparationDeck Deck => ViewModel.Deck;

		protected SongAudioViewModel ViewModel => (DataContext as SongAudioViewModel)!;
		#endregion

		#region State Variables
		private bool _isMouseDown; // Mouse left button down state
		private SegmentBoundary<EditableKeySegment>? _currentSegmentBoundary;
		/// <summary>
		/// While a left drag is active, assignments are silently dropped. Clearing it therefore
		/// needs _isMouseDown false first, which is why EndDrag resets the flag before nulling it.
		/// </summary>
		public SegmentBoundary<EditableKeySegment>? CurrentSegmentBoundary
		{
			get => _currentSegmentBoundary;
			set
			{
				if (!_isMouseDown)
				{
					// Don't let z-order changes cause the current segment boundary state to 
					// get cleared while the mouse is down
					_currentSegmentBoundary = value;
				}
			}
		}

		int _mouseDownBeat;
		EditableEnergySegment? _segment;

		double _rightButtonMouseDownLocation;
		#endregion

		#region Mouse Handling
		/// <summary>
		/// Determines if either control key is down.
		/// </summary>
		private static bool IsControlKeyDown()
		{
			return Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl);
		}

		/// <summary>
		/// During a drag the boundary snaps to the nearest beat with zero tolerance, independent of
		/// the zoom used to pick it up.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (!_isMouseDown || CurrentSegmentBoundary == null)
				return;

			double timeAtMousePosition = ViewRange
				.PixelToTime(e.GetPosition(this).X, ActualWidth);

			int beatPositionAtMousePosition = SongStructure.BeatGrid.FindBeatClosestToTime(timeAtMousePosition, 0);

			// Move the current segment boundary
			SongStructure.MoveSegmentBoundary(CurrentSegmentBoundary, beatPositionAtMousePosition);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);
		}

		/// <summary>
		/// Also runs when capture is lost for reasons other than button release, so an interrupted
		/// drag still ends its interactive edit.
		/// </summary>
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
				// ReleaseMouseCapture raises LostMouseCapture, which already calls EndDrag. The
				// following EndDrag call then sees _isMouseDown false and does nothing, so
				// EndInteractiveEdit runs once.
				ReleaseMouseCapture();

				EndDrag();

				_isMouseDown = false;
				e.Handled = true;
			}

			Focus();
		}

		/// <summary>
		/// Pairs with BeginInteractiveEdit. It is guarded by _isMouseDown so that repeated calls,
		/// from both capture loss and button up, end the edit only once.
		/// </summary>
		private void EndDrag()
		{
			if (_isMouseDown)
			{
				// Save song structure data only when moving has actually occurred.
				SongStructure.EndInteractiveEdit();

				_isMouseDown = false;
				CurrentSegmentBoundary = null;
			}
		}
		#endregion

		#region Rendering
		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);
		}
		#endregion
	}
}
