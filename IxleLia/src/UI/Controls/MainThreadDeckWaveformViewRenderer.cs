using Danceability.AudioEngine;
using IxleLia.Audio;
using IxleLia.Data;
using IxleLia.Framework;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace IxleLia.UI.Controls
{
	/// <summary>
	/// Renderer for Deck waveforms and strip charts.
	/// </summary>
	public class MainThreadDeckWaveformViewRenderer : FrameworkElement
	{
		#region Constructors
		/// <summary>
		/// Renders the deck waveform through a single TiledWaveformRenderer and redraws whenever
		/// the deck, the view range, the size or visibility changes. It binds to
		/// PreparationDeck.Instance by default.
		/// </summary>
		public MainThreadDeckWaveformViewRenderer()
		{
			// Construct a single tiled renderer instance
			_tiledRenderer = new TiledWaveformRenderer(this);

            // Updates are skipped while hidden (see BeginBitmapUpdate), so becoming visible forces
            // a refresh with a cache flush.
            IsVisibleChanged += (a, b) =>
            {
                if (IsVisible)
                    BeginBitmapUpdate(true, false, false);
            };
            // Release the deck subscriptions while out of the visual tree and restore them on return.
            Unloaded += (a, b) =>
            {
                if (Deck != null)
                {
                    Deck.PropertyChanged -= HandlePlayerPropertyChanged;
                    Deck.DeckUnloaded -= DeckOnDeckUnloaded;
                }
            };
            Loaded += (a, b) => HandleDeckChanged(Deck, Deck);
            // Set after _tiledRenderer exists, because HandleDeckChanged assigns the deck to it.
            Deck = IxleLia.Audio.PreparationDeck.Instance;
		}
		#endregion

		#region Public Properties
		// The data source
		public Deck Deck
		{
			get => (Deck)GetValue(DeckProperty);
			set => SetValue(DeckProperty, value);
		}

		// The view range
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

		// Paint a cursor onto the waveform
		public bool ShowCursor
		{
			get => (bool)GetValue(ShowCursorProperty);
			set => SetValue(ShowCursorProperty, value);
		}

		// Waveform does not move even if track is playing as long as there is nothing changing this
		public bool IsStatic
		{
			get => (bool)GetValue(IsStaticProperty);
			set => SetValue(IsStaticProperty, value);
		}

		/// <summary>
		/// The number of beats to display.	If this value is set, the control will only display
		/// the track position as a cursor, zoomed in so that this number of beats fits on the control.
		/// Set this to null to cancel this mode and revert to a full-track waveform display with
		/// optional cursor, based on the ViewRange property.
		/// </summary>
		public int? WidthInBeats
		{
			get => (int?)GetValue(WidthInBeatsProperty);
			set => SetValue(WidthInBeatsProperty, value);
		}
		#endregion
		#region Animated Styling Params
		public double BeatDetectParam1
		{
			get => (double)GetValue(BeatDetectParam1Property);
			set => SetValue(BeatDetectParam1Property, value);
		}

		public double BeatsOpacity
		{
			get => (double)GetValue(BeatsOpacityProperty);
			set => SetValue(BeatsOpacityProperty, value);
		}

		public double BeatsBevelSize
		{
			get => (double)GetValue(BeatsBevelSizeProperty);
			set => SetValue(BeatsBevelSizeProperty, value);
		}

		public double BeatsLightAngle
		{
			get => (double)GetValue(BeatsLightAngleProperty);
			set => SetValue(BeatsLightAngleProperty, value);
		}

		public double BeatsShapeScaleX
		{
			get => (double)GetValue(BeatsShapeScaleXProperty);
			set => SetValue(BeatsShapeScaleXProperty, value);
		}

		public double BeatsShapeScaleY
		{
			get => (double)GetValue(BeatsShapeScaleYProperty);
			set => SetValue(BeatsShapeScaleYProperty, value);
		}

		public double BeatsMagnitudeThreshold
		{
			get => (double)GetValue(BeatsMagnitudeThresholdProperty);
			set => SetValue(BeatsMagnitudeThresholdProperty, value);
		}

		public double MelodyOpacity
		{
			get => (double)GetValue(MelodyOpacityProperty);
			set => SetValue(MelodyOpacityProperty, value);
		}
		#endregion

		#region Styling Colors
		public Color BeatsBaseColor
		{
			get => (Color)GetValue(BeatsBaseColorProperty);
			set => SetValue(BeatsBaseColorProperty, value);
		}

		public Color MelodyGradientTopColor
		{
			get => (Color)GetValue(MelodyGradientTopColorProperty);
			set => SetValue(MelodyGradientTopColorProperty, value);
		}

		public Color MelodyGradientBottomColor
		{
			get => (Color)GetValue(MelodyGradientBottomColorProperty);
			set => SetValue(MelodyGradientBottomColorProperty, value);
		}

		public Color BackgroundGradientTopColor
		{
			get => (Color)GetValue(BackgroundGradientTopColorProperty);
			set => SetValue(BackgroundGradientTopColorProperty, value);
		}

		public Color BackgroundGradientBottomColor
		{
			get => (Color)GetValue(BackgroundGradientBottomColorProperty);
			set => SetValue(BackgroundGradientBottomColorProperty, value);
		}

		public Color CueCurveColor
		{
			get => (Color)GetValue(CueCurveColorProperty);
			set => SetValue(CueCurveColorProperty, value);
		}
		#endregion

		#region Dependency properties
		// Backing store name properties
		public static readonly DependencyProperty DeckProperty = DependencyProperty.Register(nameof (Deck), typeof (Deck), typeof (MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(null, HandleDeckChanged));

		// Changes to this re-render the data
		public static readonly DependencyProperty ViewRangeProperty = DependencyProperty.Register(nameof (ViewRange), typeof (ViewRange), typeof (MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(ViewRange.Empty, HandleViewRangeChanged));

		public static readonly DependencyProperty ViewRangeManagerProperty = DependencyProperty.Register(nameof(ViewRangeManager), typeof(ViewRangeAnimationManager), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(null));

		public static readonly DependencyProperty ShowCursorProperty = DependencyProperty.Register(nameof (ShowCursor), typeof (bool), typeof (MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(false));

		public static readonly DependencyProperty IsStaticProperty =
			DependencyProperty.Register(nameof(IsStatic), typeof(bool), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(false));

		// if this is set to a value, cursor mode is enabled, ViewRange is not used
		public static readonly DependencyProperty WidthInBeatsProperty =
			DependencyProperty.Register(nameof(WidthInBeats), typeof(int?), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(null));

		// Styling
		public static readonly DependencyProperty BeatDetectParam1Property =
			DependencyProperty.Register(nameof (BeatDetectParam1), typeof (double), typeof (MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(0.89));

		public static readonly DependencyProperty BeatsOpacityProperty =
			DependencyProperty.Register(nameof(BeatsOpacity), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(0.74));

		public static readonly DependencyProperty BeatsBevelSizeProperty =
			DependencyProperty.Register(nameof(BeatsBevelSize), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(0.0));

		public static readonly DependencyProperty BeatsLightAngleProperty =
			DependencyProperty.Register(nameof(BeatsLightAngle), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(180.0));

		public static readonly DependencyProperty BeatsShapeScaleXProperty =
			DependencyProperty.Register(nameof(BeatsShapeScaleX), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(1.06));

		public static readonly DependencyProperty BeatsShapeScaleYProperty =
			DependencyProperty.Register(nameof(BeatsShapeScaleY), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(0.8));

		public static readonly DependencyProperty BeatsMagnitudeThresholdProperty =
			DependencyProperty.Register(nameof(BeatsMagnitudeThreshold), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(0.8));

		public static readonly DependencyProperty MelodyOpacityProperty =
			DependencyProperty.Register(nameof(MelodyOpacity), typeof(double), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(1.0));

		public static readonly DependencyProperty BeatsBaseColorProperty =
			DependencyProperty.Register(nameof(BeatsBaseColor), typeof(Color), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(Colors.Azure));

		public static readonly DependencyProperty MelodyGradientTopColorProperty =
			DependencyProperty.Register(nameof(MelodyGradientTopColor), typeof(Color), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(Colors.Azure));

		public static readonly DependencyProperty MelodyGradientBottomColorProperty =
			DependencyProperty.Register(nameof(MelodyGradientBottomColor), typeof(Color), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(Colors.Azure));

		public static readonly DependencyProperty BackgroundGradientTopColorProperty =
			DependencyProperty.Register(nameof(BackgroundGradientTopColor), typeof(Color), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(Colors.White));

		public static readonly DependencyProperty BackgroundGradientBottomColorProperty =
			DependencyProperty.Register(nameof(BackgroundGradientBottomColor), typeof(Color), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(Colors.White));

		public static readonly DependencyProperty CueCurveColorProperty =
			DependencyProperty.Register(nameof(CueCurveColor), typeof(Color), typeof(MainThreadDeckWaveformViewRenderer),
			new PropertyMetadata(Color.FromArgb(27, 1, 4, 9)));
		#endregion

		#region Dependency Property Change Handlers

		private static void HandleDeckChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MainThreadDeckWaveformViewRenderer)!
				.HandleDeckChanged(e.OldValue as Deck, e.NewValue as Deck);
		}

		private static void HandleViewRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			(d as MainThreadDeckWaveformViewRenderer)!.HandleViewRangeChanged();
		}

		private void HandleViewRangeChanged()
		{
			BeginBitmapUpdate(false, false, false);
		}

		private void DeckOnDeckUnloaded(object? sender, EventArgs eventArgs)
		{
			// Clear cached bitmaps
			_tiledRenderer.InvalidateCurrentBitmap(false);

			// Kill the refreshing thread. This is a shortcut so that not all tiles have to time out one by one.
			_tiledRenderer.Update(false);
		}

		#endregion

		#region Overrides
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			BeginBitmapUpdate(false, false, false);
		}

		/// <summary>
		/// Moves event subscriptions from the old deck to the new one so the old deck no longer
		/// drives redraws of this control.
		/// </summary>
		private void HandleDeckChanged(Deck? oldPlayer, Deck newPlayer)
		{
			if (oldPlayer != null)
			{
				oldPlayer.PropertyChanged -= HandlePlayerPropertyChanged;
				oldPlayer.DeckUnloaded -= DeckOnDeckUnloaded;
			}

			if (newPlayer != null)
			{
				newPlayer.PropertyChanged += HandlePlayerPropertyChanged;
				newPlayer.DeckUnloaded += DeckOnDeckUnloaded;
			}

			_tiledRenderer.Deck = newPlayer;
		}

		private void HandlePlayerPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == Deck.FileNamePropertyName)
			{
				_tiledRenderer.InvalidateCurrentBitmap(false);
				BeginBitmapUpdate(true, false, false);
			}

			if (e.PropertyName == Deck.IsFileLoadedPropertyName
				|| e.PropertyName == Deck.IsAnalyzingWaveformPropertyName
				|| e.PropertyName == Deck.WaveAnalysisProgressPropertyName
				|| e.PropertyName == Deck.DurationPropertyName)
			{
				BeginBitmapUpdate(true, false, false);
			}

			// Because && binds tighter than ||, "Loop" triggers an update from any sender, while
			// "LoopEnable" triggers one only from a MixingDeck.
			if (sender is MixingDeck && e.PropertyName == "LoopEnable" || e.PropertyName == "Loop")
			{
				BeginBitmapUpdate(true, false, false);
			}

			// Position changes redraw only when something depends on the position: the cursor or
			// the beat-width mode centred on it. Static views never follow playback.
			if (!IsStatic && e.PropertyName == Deck.PositionPropertyName)
			{
				if (ShowCursor || WidthInBeats != null)
				{
					BeginBitmapUpdate(false, false, false);
				}
			}
		}

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			_tiledRenderer.Render(drawingContext);
		}
		#endregion

		#region Layout
		/// <summary>
		/// Reports zero desired size, so the control takes whatever size its parent arranges it to.
		/// </summary>
		protected override Size MeasureOverride(Size availableSize)
		{
			return default;
		}

		protected override Size ArrangeOverride(Size finalSize)
		{
			return finalSize;
		}
		#endregion

		#region Public Members
		public void UpdateBitmap(bool flushCache, bool invalidateCurrentBitmap, bool waitForUpdate)
		{
			BeginBitmapUpdate(flushCache, invalidateCurrentBitmap, waitForUpdate);
		}
		#endregion

		#region Implementation

		/// <summary>
		/// All redraws funnel through here. Exceptions from the renderer are written to the console
		/// and swallowed, so a failed update leaves the previous bitmap on screen.
		/// </summary>
		private void BeginBitmapUpdate(bool flushCache, bool invalidateCurrentBitmap, bool waitForUpdate)
		{
			if (Deck == null || Deck.DeckState == DeckState.Empty)
				// Player not yet initialized or no waveform data available at all, no rendering possible
				return;

			// Use the real time position at the start of the next rendered frame as a base time for the waveform position
			TimeSpan positionAtNextRenderedFrame = Deck.PositionAtNextRenderedFrame;

			// This Deck null check can never be true, because the first guard already returned on
			// null.
			if (!IsVisible || Deck == null)
			{
				// Don't render anything when control is hidden and there's no track even if only the cursor was changed
				return;
			}

			try
			{
				UpdateRenderer(positionAtNextRenderedFrame, flushCache, invalidateCurrentBitmap, waitForUpdate);
			}
			catch (Exception e)
			{
				Console.WriteLine(e);
			}
		}

		private static readonly RawBitmapRenderer Renderer = new RawBitmapRenderer(PixelFormats.Pbgra32);

		/// <summary>
		/// Works out the time window to draw and passes it, with the styling, to the tiled
		/// renderer. RenderSize is pushed to the renderer even when the height is zero.
		/// </summary>
		private void UpdateRenderer(TimeSpan cursorPosTimeSpan, bool flushCache, bool invalidateCurrentBitmap, bool waitForUpdate)
		{

			// Create bitmap if not yet done or size has changed. Returns byte array and offset for pixel buffer access.
			Int32Size requiredBitmapSize = GetRequiredBitmapSize();
			_tiledRenderer.RenderSize = RenderSize;

			// Skip all work if height is 0
			if (requiredBitmapSize.Height <= 0)
				return;

			var data = Deck;  // Just an alias for easier reading below
			double cursorPos = cursorPosTimeSpan.TotalSeconds;

			double startTime;
			double endTime;

			bool enableCursor = ShowCursor;
			bool enableLoopHighlight = false;

			// Loudness beats or cursor only
			if (WidthInBeats != null)
			{
				// Calculate view range as time as a piece of the track
				// (show part of track under cursor when zoomed in)
				double halfWidthInSeconds = data.BeatGridLinesToSeconds(WidthInBeats.Value) / 2.0;
				startTime = cursorPos - halfWidthInSeconds;
				endTime = cursorPos + halfWidthInSeconds;

				// Loop highlighting is enabled only in this cursor-centred mode.
				enableLoopHighlight = true; // no set range so the loop highlight applies
			}
			else
			{
				if (ViewRange != ViewRange.Empty)
				{
					// Get the current view range
					startTime = ViewRange.Start;
					endTime = ViewRange.End;
				}
				else
				{
					// default to whole track viewrange
					startTime = 0;
					// With no ViewRange set, the whole track is shown up to its logical end.
					endTime = data.LogicalEnd.TotalSeconds;
				}
			}


			WaveRenderArgs renderArgs = new WaveRenderArgs(Danceability.AudioEngine.WaveformStyle.DetailedWaveform)
			{
				// Pass parameters to renderer
				TimeStart = startTime,
				TimeEnd = endTime,
				Width = requiredBitmapSize.Width,
				Height = requiredBitmapSize.Height,
				Pitch = Renderer.CalculatePitch(requiredBitmapSize.Width),

				EnableCursor = enableCursor,
				CursorTime = cursorPos,
				EnableLoopHighlight = enableLoopHighlight,
			};

			// Add styling parameters
			AddStylingParameters(renderArgs);

			// Flushing happens before SetRenderArgs so the new arguments are not served from stale
			// cached tiles.
			if (flushCache)
			{
				// Flush the cache, as a new analysis may have been done
				_tiledRenderer.FlushCache();
			}

			_tiledRenderer.SetRenderArgs(renderArgs, invalidateCurrentBitmap, waitForUpdate);
		}

		/// <summary>
		/// The parameter names are string keys, and they must match exactly what the renderer
		/// expects.
		/// </summary>
		private void AddStylingParameters(WaveRenderArgs renderArgs)
		{
			var backTopColor = new ParameterInfo
			{
				// Gradient background
				Name = "Background Top Color",
				Type = ParameterType.Color
			};

			backTopColor.SetColor(BackgroundGradientTopColor);
			renderArgs.SetTweakParameter(backTopColor);

			var backBottomColor = new ParameterInfo
			{
				// Gradient background
				Name = "Background Bottom Color",
				Type = ParameterType.Color
			};

			backBottomColor.SetColor(BackgroundGradientBottomColor);
			renderArgs.SetTweakParameter(backBottomColor);

			var melodyTopColor = new ParameterInfo
			{
				// Melody Gradient Color
				Name = "Melody Gradient Top Color",
				Type = ParameterType.Color
			};

			melodyTopColor.SetColor(MelodyGradientTopColor);
			renderArgs.SetTweakParameter(melodyTopColor);

			var melodyBottomColor = new ParameterInfo
			{
				// Melody Gradient Color
				Name = "Melody Gradient Bottom Color",
				Type = ParameterType.Color
			};

			melodyBottomColor.SetColor(MelodyGradientBottomColor);
			renderArgs.SetTweakParameter(melodyBottomColor);

			var beatsColor = new ParameterInfo
			{
				Name = "Beats Base Color",
				Type = ParameterType.Color
			};

			beatsColor.SetColor(BeatsBaseColor);
			renderArgs.SetTweakParameter(beatsColor);

			// Cue / time curve color - Alpha is handled separately
			renderArgs.CueCurveColor = PremultiplyAlpha(CueCurveColor);
		}

		/// <summary>
		/// Scales each colour channel by alpha/255 and rounds. Example: R 200 with A 128 gives
		/// 200*128/255 = 100.4, which rounds to 100. Alpha itself is left unchanged.
		/// </summary>
		public static Color PremultiplyAlpha(Color pixel)
		{
			return Color.FromArgb(pixel.A,
				PremultiplyAlpha_Component(pixel.R, pixel.A),
				PremultiplyAlpha_Component(pixel.G, pixel.A),
				PremultiplyAlpha_Component(pixel.B, pixel.A));
		}

		//premultiple component by its associated alpha (in range 0-255)
		private static byte PremultiplyAlpha_Component(byte source, byte alpha)
		{
			return (byte)Math.Round((double)((float)source * (float)alpha / 255));
		}
		#endregion
		#region Mouse Handling
		public void MousePositionUpdated(MouseEventArgs e)
		{
		}

		/// <summary>
		/// Clears the hover segment and redraws, but only in static mode.
		/// </summary>
		public void MouseLeft()
		{
			if (IsStatic)
			{
				_currentMouseOverSegment = null;
				BeginBitmapUpdate(true, false , false);
			}
		}
		#endregion

		#region Private Members
		/// <summary>
		/// Divides by the DPI factor, which is 1/M11. The result therefore multiplies device units
		/// per DIP, for example a width of 300 at 150% scaling gives 450 pixels.
		/// </summary>
		private IxleLia.Framework.Int32Size GetRequiredBitmapSize()
		{
			double dpi = GetDpiFactor();

			// Divide by DPI factor, there seems to be some odd conflict when the device pixel density is different from 96
			int width = (int)(RenderSize.Width / dpi);
			int height = (int)(RenderSize.Height / dpi);
			return new IxleLia.Framework.Int32Size(width, height);
		}

		/// <summary>
		/// Returns 1.0 before the control is attached to a presentation source, so sizes computed
		/// before the first layout assume 96 DPI.
		/// </summary>
		public double GetDpiFactor()
		{
			PresentationSource presentationSource = PresentationSource.FromVisual(this);
			if (presentationSource == null)
				return 1.0;

			CompositionTarget compositionTarget = presentationSource.CompositionTarget;
			if (compositionTarget == null)
				return 1.0;

			Matrix dpiTransform = compositionTarget.TransformToDevice;
			return 1.0 / dpiTransform.M11;
		}
		#endregion
		#region Private Fields
		private SongEnergySegment? _currentMouseOverSegment;

		private TiledWaveformRenderer _tiledRenderer;
		#endregion
	}
}
