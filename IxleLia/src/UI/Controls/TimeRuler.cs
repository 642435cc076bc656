using IxleLia.Framework.Extensions;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DEPENDENCY_SOURCE_TYPE = System.Windows.DependencyPropertyChangedEventArgs;

namespace IxleLia.UI.Controls
{
    public class TimeRuler : FrameworkElement
    {
        double _dpiFactor = 1.0;

        public TimeRuler()
        {
            ClipToBounds = true;
            // The deck is assigned on load, so any deck set beforehand is replaced.
            Loaded += (a, b) =>
            {
                Deck = IxleLia.Audio.PreparationDeck.Instance;
                // The property callback may already have subscribed, so any existing handler is
                // removed first to keep a single subscription.
                UnsubscribeFromDeckEvents(Deck);
                SubscribeToDeckEvents(Deck);
            };
            Unloaded += (a, b) =>
            {
                UnsubscribeFromDeckEvents(Deck);
            };

        }



        #region Deck

        public static readonly DependencyProperty DeckProperty = DependencyProperty.Register("Deck",
            typeof(IxleLia.Audio.Deck), typeof(TimeRuler), new UIPropertyMetadata
            {
                PropertyChangedCallback = HandleDeckPropertyChanged
            });

        private static void HandleDeckPropertyChanged(DependencyObject d, DEPENDENCY_SOURCE_TYPE e)
        {
            ((TimeRuler)d).UnsubscribeFromDeckEvents(e.OldValue as IxleLia.Audio.Deck);
            ((TimeRuler)d).SubscribeToDeckEvents(e.NewValue as IxleLia.Audio.Deck);
        }

        public IxleLia.Audio.Deck Deck
        {
            get { return (IxleLia.Audio.Deck)GetValue(DeckProperty); }
            set { SetValue(DeckProperty, value); }
        }

        private void SubscribeToDeckEvents(IxleLia.Audio.Deck project)
        {
            // Subscribing only while loaded keeps the handler off decks while the ruler is not in
            // the visual tree.
            if (IsLoaded && project != null)
            {
                project.PropertyChanged += this.HandlePropertyChanged;
            }
        }

        private void UnsubscribeFromDeckEvents(IxleLia.Audio.Deck project)
        {
            if (project != null)
            {
                project.PropertyChanged -= this.HandlePropertyChanged;
            }
        }

        private void HandlePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == IxleLia.Audio.Deck.DurationPropertyName)
            {
                InvalidateVisual();
            }
        }

        #endregion

        #region ViewRange (DependencyProperty)

        public ViewRange ViewRange
        {
            get => (ViewRange)GetValue(ViewRangeProperty);
            set => SetValue(ViewRangeProperty, value);
        }

        public static readonly DependencyProperty ViewRangeProperty =
            DependencyProperty.Register("ViewRange", typeof(ViewRange), typeof(TimeRuler),
                                        new FrameworkPropertyMetadata(new ViewRange(), FrameworkPropertyMetadataOptions.AffectsRender));

        #endregion

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (Deck == null)
            {
                return;
            }

            _dpiFactor = this.GetDpiFactor() ?? 1.0;

            // ruler line
            {
                var black = new SolidColorBrush(Colors.Black);
                var pen = new Pen(black, _dpiFactor);
                pen.Freeze();
                double p = ToNearestPixelCenter(ActualHeight - 0.5);
                drawingContext.DrawLine(pen, new System.Windows.Point(-1, p), new System.Windows.Point(ActualWidth + 1, p));
            }

            DrawTicks(drawingContext);
        }

        protected void DrawTicks(DrawingContext drawingContext)
        {
            if (Deck.Duration.TotalSeconds <= 0.0)
            {
                return;
            }

            if (ViewRange.Range <= 0)
            {
                return;
            }

            double t = 0.0;
            // The value is inverted on the next line, so the variable then holds pixels per second
            // despite its name.
            double secondsPerPixel = PixelToTime(1) - PixelToTime(0);
            if (secondsPerPixel <= 0)
            {
                return;
            }

            secondsPerPixel = 1.0 / secondsPerPixel;

            double stepSizeSeconds = 0.0;

            double[] quantizationSteps = new double[]
            {
                1,        // s
                2,        // s
                5,        // s
                10,       // s
                15,       // s
                30,       // s
                60,       // s ( 1 min)
                120,      // s ( 2 min)
                300,      // s ( 5 min)
                600,      // s (10 min)
                900,      // s (15 min)
                1800      // s (30 min)
            };

            double minStepSize = Math.Min(this.ActualWidth / 3, 100);
            // Picks the first step whose spacing passes minStepSize, which is at most 100 px and a
            // third of the width. The check runs before each assignment, so the step in force is
            // the last one that was tried. For example, at 20 px/s, 5 s gives 100 px, which does
            // not pass, so 10 s is taken; if even 1800 s never passes, 1800 is kept.
            foreach (var quantizationStep in quantizationSteps)
            {
                if (secondsPerPixel * stepSizeSeconds > minStepSize)
                {
                    break;
                }

                stepSizeSeconds = quantizationStep;
            }

            // Starts one step before the first visible tick, never below zero.
            t = (Math.Floor(PixelToTime(0) / stepSizeSeconds) - 1) * stepSizeSeconds;
            if (t < 0.0)
            {
                t = 0.0;
            }

            var displayMinutes = stepSizeSeconds >= 60.0;
            // Ticks closer than 2 px are not drawn at all, which also keeps the loop below from
            // running for a very long time.
            if (TimeToPixel(t + stepSizeSeconds) - TimeToPixel(t) < 2 /* pix */)
            {
                return;
            }

            Brush textBrush = TextBlock.GetForeground(this);
            if (!textBrush.IsFrozen)
            {
                textBrush = textBrush.CloneCurrentValue();
                if (textBrush.CanFreeze)
                {
                    textBrush.Freeze();
                }
            }

            var textPen = new Pen(textBrush, _dpiFactor * 1);
            textPen.Freeze();

            var cultureInfo = System.Globalization.CultureInfo.GetCultureInfo("en-us");
            var typeface = new Typeface(TextBlock.GetFontFamily(this),
                TextBlock.GetFontStyle(this), TextBlock.GetFontWeight(this), TextBlock.GetFontStretch(this));

            TextOptions.SetTextRenderingMode(this, TextRenderingMode.ClearType);

            do
            {
                var txtPos = new System.Windows.Point(ToNearestPixelCenter(TimeToPixel(t)), 6);

                // Stops 40 px past the right edge so that a label centred just off-screen is still
                // partly drawn.
                if ((txtPos.X - ActualWidth) >= 40)
                {
                    break;
                }

                // A tick left of the view is moved to 5 px and then its label is shifted to sit
                // flush at the left edge. That label is drawn only if its time still maps to at
                // least -0.1 px.
                if (txtPos.X < 0)
                {
                    txtPos.X = 5;
                }

                string text;
                if (displayMinutes)
                {
                    var m = Math.Floor(t / 60);
                    text = $" {m}:00";
                }
                else
                {
                    if (t < 60.0)
                    {
                        text = $" 0:{((int)t):00}";
                    }
                    else
                    {
                        var minutes = Math.Floor(t / 60);
                        var seconds = (((int)t) % 60);
                        text = $" {minutes}:{seconds:00}";
                    }
                }

                if (TimeToPixel(t) >= -0.1)
                {
                    var txtFormatted = new FormattedText(text, cultureInfo,
                        FlowDirection.LeftToRight, typeface, TextBlock.GetFontSize(this),
                        textBrush, null, TextFormattingMode.Display);

                    txtFormatted.TextAlignment = TextAlignment.Center;
                    drawingContext.DrawLine(textPen, new System.Windows.Point(txtPos.X, 0), new System.Windows.Point(txtPos.X, 5));

                    if (txtPos.X == 5)
                    {
                        txtPos.X = txtFormatted.Width / 2.0;
                    }
                    drawingContext.DrawText(txtFormatted, txtPos);
                }

                t += stepSizeSeconds;
            } while (true);
        }

        double ToNearestPixelCenter(double p)
        {
            // Snaps to the centre of a device pixel so that 1-pixel lines come out sharp and not
            // blurred.
            return (Math.Round(p / _dpiFactor + 0.5) * _dpiFactor) - 0.5;
        }

        double ToNearestPixelEdge(double p)
        {
            return (Math.Round(p / _dpiFactor)) * _dpiFactor;
        }

        double TimeToPixel(double seconds)
        {
            return this.ViewRange.TimeToPixel(seconds, ActualWidth);
        }

        double PixelToTime(double pixel)
        {
            return this.ViewRange.PixelToTime(pixel, ActualWidth);
        }
    }
}
