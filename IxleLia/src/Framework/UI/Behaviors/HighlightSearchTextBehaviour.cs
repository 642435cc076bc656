/*
 * Highlights every case-insensitive occurrence of SearchText in a TextBlock by rebuilding its
 * Inlines from plain Runs and Runs whose background is HighlightBackgroundBrush. The text comes
 * from DisplayText, which on attach is bound to the same path as the TextBlock's Text binding. A
 * change to DisplayText or SearchText calls UpdateHighlighting, which finds the matches, and
 * AddHighlights and ReplaceRuns turn them into Runs. A flag that is set while the Inlines are
 * replaced makes any update triggered during that replacement return early.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.Framework.UI.Behaviors
{
    public class HighlightSearchTextBehaviour : Behavior<TextBlock>
    {
        public static readonly DependencyProperty HighlightBackgroundBrushProperty = DependencyProperty.Register(
            "HighlightBackgroundBrush", typeof (Brush), typeof (HighlightSearchTextBehaviour), new PropertyMetadata(null));

        public static readonly DependencyProperty SearchTextProperty = DependencyProperty.Register(
            "SearchText", typeof (string), typeof (HighlightSearchTextBehaviour), new PropertyMetadata("", OnSearchTextPropertyChanged));
        public static readonly DependencyProperty DisplayTextProperty = DependencyProperty.Register(
            "DisplayText", typeof (string), typeof (HighlightSearchTextBehaviour), new PropertyMetadata("", OnDisplayTextPropertyChanged));

        private bool isUpdatingText;
        private static DependencyPropertyDescriptor TextPropertyDescriptor;

        public string SearchText
        {
            get { return (string) GetValue(SearchTextProperty); }
            set { SetValue(SearchTextProperty, value); }
        }

        public Brush HighlightBackgroundBrush
        {
            get { return (Brush) GetValue(HighlightBackgroundBrushProperty); }
            set { SetValue(HighlightBackgroundBrushProperty, value); }
        }

        private static void OnSearchTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HighlightSearchTextBehaviour).OnSearchTextPropertyChanged((string) e.OldValue, (string) e.NewValue);
        }

        /// <summary>
        /// A match given by its start index and length in DisplayText. The list of matches is kept
        /// ascending and non-overlapping, which AddHighlights relies on to cut the text in order.
        /// </summary>
        private struct Highlight
        {
            public int Start;
            public int Count;
        }

        private string DisplayText
        {
            // A null value reads as an empty string, so matching and cutting never see null.
            get { return GetValue(DisplayTextProperty) as string ?? ""; }
            
        }

        private static void OnDisplayTextPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as HighlightSearchTextBehaviour).OnDisplayTextPropertyChanged((string)e.OldValue, (string)e.NewValue);
        }

        static HighlightSearchTextBehaviour()
        {
            TextPropertyDescriptor = DependencyPropertyDescriptor.FromProperty(TextBlock.TextProperty, typeof(TextBlock));
        }

        protected override void OnAttached()
        {
            System.Windows.Data.BindingExpression bindingExpression = this.AssociatedObject.GetBindingExpression(TextBlock.TextProperty);

            // Only a Text binding that has a path is copied, and only its path; the new binding
            // has none of the original's source, converter or format. Without such a binding
            // DisplayText stays empty, and the first update replaces the TextBlock's content with
            // a single empty Run.
            if (bindingExpression != null && bindingExpression.ParentBinding != null && bindingExpression.ParentBinding.Path != null)
            {
                BindingOperations.SetBinding(this, DisplayTextProperty, new System.Windows.Data.Binding(bindingExpression.ParentBinding.Path.Path));
            }

            // Builds the Runs once at attach, so the text is split before either property changes.
            UpdateHighlighting();
        }

        protected override void OnDetaching()
        {
            BindingOperations.ClearBinding(this, DisplayTextProperty);
        }

        private void OnSearchTextPropertyChanged(string oldValue, string newValue)
        {
            UpdateHighlighting();
        }

        private void OnDisplayTextPropertyChanged(string oldValue, string newValue)
        {
            // Each change of DisplayText therefore rebuilds the Runs twice: now, and again when
            // the dispatcher reaches Background priority.
            UpdateHighlighting();

            //priority background to allow all visuals to come through first
            System.Windows.Threading.Dispatcher.CurrentDispatcher.BeginInvoke(new Action(() =>
            {
                if (this.AssociatedObject != null)
                {
                    UpdateHighlighting();
                }
            }), System.Windows.Threading.DispatcherPriority.Background, null);
        }

        protected void UpdateHighlighting()
        {
            var searchText = this.SearchText;

            // The flag is set while ReplaceRuns rewrites the Inlines. An update triggered inside
            // that rewrite returns here instead of rebuilding the Runs that are being added.
            if (isUpdatingText)
            {
                return;
            }

            var displayText = this.DisplayText;

            // An empty search or no match still goes through AddHighlights with no entries. That
            // replaces the Inlines with a single plain Run of the whole text, which removes old
            // highlighting.
            if (string.IsNullOrEmpty(searchText))
            {
                AddHighlights(new Highlight[] { });
                return;
            }

            var start = displayText.IndexOf(searchText, StringComparison.InvariantCultureIgnoreCase);

            if (start < 0)
            {
                AddHighlights(new Highlight[] { });
                return;
            }

            var highlights = new List<Highlight>();

            do
            {
                highlights.Add(new Highlight { Start = start, Count = searchText.Length });
                // The next search starts after the end of the previous match, so matches never
                // overlap. For "Banana" and "an" the hits are at 1 and 3, giving highlights (1, 2)
                // and (3, 2), and the search from 5 returns -1.
                start = displayText.IndexOf(searchText, start + searchText.Length, StringComparison.InvariantCultureIgnoreCase);
            }
            while (start > -1);

            AddHighlights(highlights);
        }

        private void AddHighlights(IList<Highlight> highlights)
        {
            string displayText = this.DisplayText;
            var runs = new List<Run>();
            var textStart = 0;

            foreach (var highlight in highlights)
            {
                // This is the text between the previous match and the current one. For the Banana
                // example the Runs are "B", "an", an empty Run between the adjacent matches, "an",
                // and finally "a".
                var normalText = displayText.Substring(textStart, highlight.Start - textStart);
                var matchingText = displayText.Substring(highlight.Start, highlight.Count);

                runs.Add(new Run(normalText));
                runs.Add(new Run(matchingText)
                {
                    Background = this.HighlightBackgroundBrush
                });

                textStart = highlight.Start + highlight.Count;
            }

            // The text after the last match, or the whole text when there are no highlights,
            // always closes the list, so at least one Run is produced.
            var remainingText = displayText.Substring(textStart, displayText.Length - textStart);
            runs.Add(new Run(remainingText));

            ReplaceRuns(runs);
        }

        private void ReplaceRuns(IEnumerable<Run> runs)
        {
            // The finally block resets the flag even if adding a Run throws, so later updates are
            // not blocked permanently.
            try
            {
                isUpdatingText = true;
                this.AssociatedObject.Inlines.Clear();

                foreach (var run in runs)
                {
                    AssociatedObject.Inlines.Add(run);
                }
            }
            finally
            {
                isUpdatingText = false;
            }
        }

        private void ClearHighlightsIfNone(IList<Highlight> highlights)
        {
            if (highlights.Any())
            {
                return;
            }

            var displayText = this.DisplayText;
            this.AssociatedObject.Inlines.Clear();
            this.AssociatedObject.Inlines.Add(new Run(displayText));
        }
    }
}
