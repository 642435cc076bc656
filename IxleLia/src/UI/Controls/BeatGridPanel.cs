namespace IxleLia.UI.Controls {
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    /// <summary>
    /// Custom panel responsible for displaying Beat rulers.
    /// Each child must have a Beat property attached.
    /// </summary>
    public class BeatGridPanel : Panel {
        public IxleLia.Domain.BeatGrid BeatGrid {
            get { return (IxleLia.Domain.BeatGrid)GetValue(BeatGridProperty); }
            set { SetValue(BeatGridProperty, value); }
        }

        public ViewRange ViewRange {
            get { return (ViewRange)GetValue(ViewRangeProperty); }
            set { SetValue(ViewRangeProperty, value); }
        }

        public static readonly DependencyProperty BeatGridProperty = DependencyProperty.Register("BeatGrid", typeof(IxleLia.Domain.BeatGrid), typeof(BeatGridPanel), 
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsArrange));
        
        public static readonly DependencyProperty ViewRangeProperty = DependencyProperty.Register("ViewRange", typeof(ViewRange), typeof(BeatGridPanel),
            new FrameworkPropertyMetadata(ViewRange.Empty, FrameworkPropertyMetadataOptions.AffectsArrange));
        
        public static readonly DependencyProperty IsLongestAmongstSiblingsProperty = DependencyProperty.RegisterAttached("IsLongestAmongstSiblings", typeof(bool), typeof(BeatGridPanel),
            new PropertyMetadata(false));

        /// <summary>
        /// Changing the end or start beat of a child re-arranges this panel, as does changing
        /// BeatGrid or ViewRange.
        /// </summary>
        public static readonly DependencyProperty EndBeatProperty = DependencyProperty.RegisterAttached("EndBeat", typeof(int), typeof(BeatGridPanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty StartBeatProperty = DependencyProperty.RegisterAttached("StartBeat", typeof(int), typeof(BeatGridPanel),
            new FrameworkPropertyMetadata(0, FrameworkPropertyMetadataOptions.AffectsParentArrange));


        public static bool GetIsLongestAmongstSiblings(DependencyObject obj) {
            return (bool)obj.GetValue(IsLongestAmongstSiblingsProperty);
        }

        public static void SetIsLongestAmongstSiblings(DependencyObject obj, bool value) {
            obj.SetValue(IsLongestAmongstSiblingsProperty, value);
        }

        public static int GetStartBeat(DependencyObject obj) {
            return (int)obj.GetValue(StartBeatProperty);
        }

        /// <summary>
        /// Specifies where (at which beat) this element should be drawn in BeatGridPanel.
        /// <see cref="BeatGridPanel"/>
        /// </summary>
        public static void SetStartBeat(DependencyObject obj, int value) {
            obj.SetValue(StartBeatProperty, value);
        }

        public static int GetEndBeat(DependencyObject obj) {
            return (int)obj.GetValue(EndBeatProperty);
        }

        /// <summary>
        /// Specifies where (at which beat) this element should end drawing, or if it's a point to draw a time marker.
        /// <see cref="BeatGridPanel"/>
        /// </summary>
        public static void SetEndBeat(DependencyObject obj, int value) {
            obj.SetValue(EndBeatProperty, value);
        }

        protected override Size MeasureOverride(Size availableSize) {
            foreach (UIElement child in Children)
                child.Measure(availableSize);

            return base.MeasureOverride(availableSize);
        }

        protected override Size ArrangeOverride(Size finalSize) {
            // Arranging is skipped while the panel has no area or no beat grid, because beats
            // cannot be turned into positions without a grid.
            if (finalSize.Height > 0 && finalSize.Width > 0 && BeatGrid != null) {
                UIElement longestChild = null;
                double longestWidth = 0.0;

                // Children are compared by time span rather than by pixel width, so the longest
                // element is found even when it lies partly outside the visible range.
                foreach (UIElement child in Children) {
                    // What beats are we dealing with?
                    var beatLeft = GetStartBeat(child);
                    var beatRight = GetEndBeat(child);

                    // Convert beats to time
                    var timeLeft = BeatGrid.BeatToTime(beatLeft);
                    // An element whose end beat equals its start beat, such as a point marker,
                    // gets zero time here.
                    var timeRight = BeatGrid.BeatToTime(beatRight);

                    // Total time from left point at beatLeft, until where the segment is over at beatRight
                    var segment = timeRight - timeLeft;
                    
                    // Convert those times to pixel locations
                    double pixelLeftPos = Math.Round(ViewRange.TimeToPixel(timeLeft, finalSize.Width));

                    // Both edges are rounded before subtracting, so neighbouring elements that
                    // share a beat also share a pixel edge. For example, 10.4 to 20.6 becomes 10
                    // to 21, a width of 11.
                    double pixelRightPos = Math.Round(ViewRange.TimeToPixel(timeRight, finalSize.Width));

                    // Total pixel width from left point, to where current BeatRuler segment is over 
                    double pixelWidth = pixelRightPos - pixelLeftPos;
                    
                    // Primary/outer beat ruler should also have the longest text to display on a line alongside indicators.
                    if (segment > longestWidth) {
                        // Ties keep the earlier child, because a later one must be strictly longer
                        // to replace it.
                        longestChild = child;
                        longestWidth = segment;
                    }
                    
                    // Calculate our x to be drawn from BeatToTime at our StartBeat
                    if (pixelWidth > 0)
                        child.Arrange(new Rect(pixelLeftPos, 0, pixelWidth, finalSize.Height));

                    // Every child is cleared on each pass and only the winner is set after the
                    // loop, so at most one child carries the flag at a time.
                    SetIsLongestAmongstSiblings(child, false);
                }

                // This stays null when no child spans a positive time, for example when every
                // child has equal start and end beats, and then no child is flagged.
                if (longestChild != null) {
                    SetIsLongestAmongstSiblings(longestChild, true);
                }
            }

            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Returns null for a null parent, an empty name, or when nothing in the visual subtree has
        /// that name.
        /// </summary>
        public static DependencyObject FindChild(DependencyObject parent, string name) {
            if (parent == null || string.IsNullOrEmpty(name))
                return null;

            // The starting element itself counts as a match, so searching an element for its own
            // name returns that element.
            if (parent is FrameworkElement && (parent as FrameworkElement).Name == name)
                return parent;

            DependencyObject foundChild = null;

            // Applying the template first makes template parts visible as visual children before
            // the search walks them.
            if (parent is FrameworkElement) {
                (parent as FrameworkElement).ApplyTemplate();
            }

            // The search is depth-first in child order, and the first match found ends it.
            for (int i = 0, count = VisualTreeHelper.GetChildrenCount(parent); i < count; i++) {
                foundChild = FindChild(VisualTreeHelper.GetChild(parent, i), name);
                if (foundChild != null)
                    break;
            }

            return foundChild;
        }
    }
}
