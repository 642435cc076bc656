/*
 * Draws a track's waveform from a bindable collection of peak values, fitted to the control's
 * current size and to the track's Duration. Replacing Peaks or editing the collection in place
 * both invalidate the visual. OnRender then picks block or zig-zag drawing from WaveformStyle, and
 * can first scale every peak by a normalizing factor. Block style uses GroupPeaksByBlock to split
 * the peaks into groups that each cover five pixels of time, and reduces each group to an RMS bar.
 * Zig-zag style draws one minimum point and one maximum point per peak, with PeakLength setting
 * how much time each peak covers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using IxleLia.Audio;
using IxleLia.Framework.Extensions;

namespace IxleLia.UI.Controls
{
    public class WaveformRenderer : FrameworkElement
    {
        public static readonly DependencyProperty WaveformLineBrushProperty = DependencyProperty.Register("WaveformLineBrush", typeof(Brush), typeof(WaveformRenderer), new UIPropertyMetadata(Brushes.DarkGray));
        /// <summary>
        /// Peaks is not flagged AffectsRender, so its change callback subscribes to the collection
        /// and invalidates the visual itself.
        /// </summary>
        public static readonly DependencyProperty PeaksProperty = DependencyProperty.Register("Peaks", typeof(ObservableCollection<AudioPeakValues>), typeof(WaveformRenderer), new UIPropertyMetadata(null, HandlePeaksChanged));
        public static readonly DependencyProperty DurationProperty = DependencyProperty.Register("Duration", typeof(TimeSpan), typeof(WaveformRenderer), new FrameworkPropertyMetadata(default(TimeSpan), FrameworkPropertyMetadataOptions.AffectsRender));
        /// <summary>
        /// Time covered by one peak, in the unit of Duration.TotalSeconds, since both layouts
        /// compare it with or multiply it by that value.
        /// </summary>
        public static readonly DependencyProperty PeakLengthProperty = DependencyProperty.Register("PeakLength", typeof(double), typeof(WaveformRenderer), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty NormalizePeaksProperty = DependencyProperty.Register("NormalizePeaks", typeof(bool), typeof(WaveformRenderer), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty WaveformStyleProperty = DependencyProperty.Register(
            "WaveformStyle", typeof(WaveformStyle), typeof(WaveformRenderer), new FrameworkPropertyMetadata(WaveformStyle.Block, FrameworkPropertyMetadataOptions.AffectsRender));

        public WaveformStyle WaveformStyle
        {
            get { return (WaveformStyle)GetValue(WaveformStyleProperty); }
            set { SetValue(WaveformStyleProperty, value); }
        }

        public bool NormalizePeaks
        {
            get { return (bool)GetValue(NormalizePeaksProperty); }
            set { SetValue(NormalizePeaksProperty, value); }
        }

        public double PeakLength
        {
            get { return (double)GetValue(PeakLengthProperty); }
            set { SetValue(PeakLengthProperty, value); }
        }

        public TimeSpan Duration
        {
            get { return (TimeSpan)GetValue(DurationProperty); }
            set { SetValue(DurationProperty, value); }
        }

        static void HandlePeaksChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((WaveformRenderer)d).HandlePeaksChanged((ObservableCollection<AudioPeakValues>)e.OldValue, (ObservableCollection<AudioPeakValues>)e.NewValue);
        }

        /// <summary>
        /// Moves the CollectionChanged subscription from the old collection to the new one, so
        /// peaks added later still trigger a redraw and a collection that has been swapped out no
        /// longer does.
        /// </summary>
        void HandlePeaksChanged(ObservableCollection<AudioPeakValues> oldValue, ObservableCollection<AudioPeakValues> newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= HandlePeaksCollectionChanged;
            if (newValue != null)
                newValue.CollectionChanged += HandlePeaksCollectionChanged;
            InvalidateVisual();
        }

        void HandlePeaksCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            InvalidateVisual();
        }

        public ObservableCollection<AudioPeakValues> Peaks
        {
            get { return (ObservableCollection<AudioPeakValues>)GetValue(PeaksProperty); }
            set { SetValue(PeaksProperty, value); }
        }

        public Brush WaveformLineBrush
        {
            get { return (Brush)GetValue(WaveformLineBrushProperty); }
            set { SetValue(WaveformLineBrushProperty, value); }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Asks for no space of its own, so the waveform fills whatever size the parent
            // arranges, which then becomes RenderSize.
            return new Size();
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            return finalSize;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // There is nothing to draw without peaks, and a zero Duration would make both layouts
            // divide by zero when turning seconds into pixels.
            if (Peaks == null || Peaks.Count == 0 || Duration == TimeSpan.Zero)
                return;
            // Clips to the control's bounds because tall peaks and the 3-pixel block pen can reach
            // past the edges.
            drawingContext.PushClip(new RectangleGeometry(new Rect(new Point(), RenderSize)));
            var normalizingScaleFactor = 1.0;
            if (NormalizePeaks)
                normalizingScaleFactor = CalculateNormalizingScaleFactor(Peaks);
            if (WaveformStyle == WaveformStyle.ZigZag)
                RenderZigZagStyle(drawingContext, normalizingScaleFactor);
            else
                RenderBlockStyle(drawingContext, normalizingScaleFactor);
            base.OnRender(drawingContext);
        }

        void RenderBlockStyle(DrawingContext drawingContext, double normalizingScaleFactor)
        {
            // Seconds per pixel, which makes actualDistance the time one 5-pixel block covers: a
            // 300 s track in 600 px gives 0.5 s per pixel and 2.5 s per block.
            var surfaceSecondDistance = Duration.TotalSeconds / RenderSize.Width;
            var actualDistance = 5 * surfaceSecondDistance;

            // Dividing by 2.5 rather than 2 places a full-scale peak of 1 at 0.4 of the height
            // from the centre, leaving a margin above and below.
            var verticalScaleFactor = RenderSize.Height / 2.5 * normalizingScaleFactor;
            var verticalCenter = RenderSize.Height / 2;


            // Each group becomes one bar: the negated RMS of its minima goes above the centre and
            // the RMS of its maxima goes below it, each pushed at least 3 pixels out so quiet
            // blocks still show a 6-pixel bar.
            var groupedPeaks = GroupPeaksByBlock(Peaks, actualDistance, PeakLength).Select(groupOfPeaks =>
            {
                var min = -groupOfPeaks.Select(p => p.MinValue).Rms();
                var max = groupOfPeaks.Select(p => p.MaxValue).Rms();
                return new AudioPeakValues(verticalCenter + Math.Min(min * verticalScaleFactor, -3), verticalCenter + Math.Max(max * verticalScaleFactor, 3));
            });

            var horizontalLocation = 0.0;
            var geometry = new StreamGeometry();
            using (var geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(new Point(0, verticalCenter), false, false);
                foreach (var peaksGroup in groupedPeaks)
                {
                    // Moves unstroked to the bar's lower end, then strokes up to its upper end,
                    // which gives separate vertical bars 5 pixels apart.
                    geometryContext.LineTo(new Point(horizontalLocation, peaksGroup.MaxValue), false, false);
                    geometryContext.LineTo(new Point(horizontalLocation, peaksGroup.MinValue), true, true);
                    horizontalLocation += 5;
                }
            }
            drawingContext.DrawGeometry(null, new Pen(WaveformLineBrush, 3), geometry);
        }

        /// <summary>
        /// Groups the peaks by blocks
        /// </summary>
        IEnumerable<IEnumerable<AudioPeakValues>> GroupPeaksByBlock(IEnumerable<AudioPeakValues> peaks, double blockDuration, double peakLength)
        {
            // Walks the peaks by their running end time; a peak whose end passes the current block
            // end closes the group and opens the next block. With 1 s peaks and 2.5 s blocks, the
            // peaks ending at 1 and 2 form the first group, and the peak ending at 3 starts a
            // group that runs to 5.
            var currentPeaks = new List<AudioPeakValues>();
            double currentBlockEnd = blockDuration;
            double currentPeakEnd = 0;
            foreach (var peak in peaks)
            {
                currentPeakEnd += PeakLength;
                while (currentPeakEnd > currentBlockEnd)
                {
                    // The same list instance is yielded and then cleared, so a caller must use
                    // each group before asking for the next, as the Select in RenderBlockStyle
                    // does. A block lying wholly inside one peak takes that peak.
                    if (currentPeaks.Count == 0)
                        currentPeaks.Add(peak);
                    yield return currentPeaks;
                    currentPeaks.Clear();
                    currentBlockEnd += blockDuration;
                }
                currentPeaks.Add(peak);
            }
            // The last, possibly partial, group is always returned, even when no peaks were given.
            yield return currentPeaks;
        }

        void RenderZigZagStyle(DrawingContext drawingContext, double normalizingScaleFactor)
        {
            // Pixels per second; each peak spans PeakLength of that, split evenly between a stroke
            // to its minimum and a stroke to its maximum. At 2 px per second and 0.1 s peaks, each
            // half is 0.1 px wide.
            var horizontalScaleFactor = RenderSize.Width / Duration.TotalSeconds;
            var lineLength = (PeakLength * horizontalScaleFactor) / 2;
            var verticalScaleFactor = RenderSize.Height / 2.5 * normalizingScaleFactor;
            var verticalCenter = RenderSize.Height / 2;
            var horizontalLocation = 0.0;
            var geometry = new StreamGeometry();
            using (var geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(new Point(0, verticalCenter), false, false);
                foreach (var peak in Peaks)
                {
                    // Minimum and maximum are drawn in turn, so consecutive peaks form one
                    // continuous zig-zag line that starts at the centre.
                    var verticalLocation = verticalCenter + (peak.MinValue * verticalScaleFactor);
                    geometryContext.LineTo(new Point(horizontalLocation, verticalLocation), true, true);
                    horizontalLocation += lineLength;
                    var verticalLocation2 = verticalCenter + (peak.MaxValue * verticalScaleFactor);
                    geometryContext.LineTo(new Point(horizontalLocation, verticalLocation2), true, true);
                    horizontalLocation += lineLength;
                }
            }
            drawingContext.DrawGeometry(null, new Pen(WaveformLineBrush, 1), geometry);
        }

        double CalculateNormalizingScaleFactor(IEnumerable<AudioPeakValues> peaks)
        {
            // Largest magnitude across all maxima and absolute minima; its reciprocal scales that
            // peak to 1, so 0.5 gives a factor of 2, and an all-silent track keeps a factor of 1
            // instead of dividing by zero.
            var maxValue = peaks.SelectMany(p => new[] { p.MaxValue, Math.Abs(p.MinValue) }).Max();
            return maxValue != 0 ? 1 / maxValue : 1;
        }
    }
}
