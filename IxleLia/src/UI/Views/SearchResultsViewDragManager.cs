using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using IxleLia.Domain;
using IxleLia.Framework.UI.DragDrop;
using System.Windows;
using System.Windows.Controls;

using JetBrains.Annotations;

namespace IxleLia.UI.Views
{
    /// <summary>
    ///   An AdviseDragSource implementation for the SearchResultsView playlist. Implements minimal
    ///   curernt requirements for dragging songs from search results view to the playlist.
    /// </summary>
    [UsedImplicitly]
    [SuppressMessage("Microsoft.Maintainability", "CA1501:AvoidExcessiveInheritance")]
    public class SearchResultsViewDragManager : Freezable, IDragSourceAdvisor
    {
        /// <summary>
        /// The same selection is offered in two formats: the Songs format for drops inside the app,
        /// and a file drop list for other programs.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0")]
        public DataObject GetDataObject([NotNull] UIElement draggedElt)
        {
            var dataObject = new DataObject(DataFormatIdentifiers.Songs, ListView.SelectedItems.Cast<QueuedFile>().ToList());
            AddFileDropList(dataObject);
            return dataObject;
        }

        private void AddFileDropList(DataObject dataObject)
        {
            // Entries without a Song fall back to their FileName, so every selected item
            // contributes one path.
            var paths = ListView.SelectedItems.Cast<QueuedFile>().Select(s => s.Song == null ? s.FileName : s.Song.File).ToArray();
            // An empty file drop list is not set, so the data object then carries only the Songs
            // format.
            if (paths.Length == 0)
            {
                return;
            }
            var data = new StringCollection();
            data.AddRange(paths);
            dataObject.SetFileDropList(data);
        }

        public void FinishDrag([NotNull] UIElement draggedElt, DragDropEffects finalEffects)
        {

        }

        #region Framework fields

        public static readonly DependencyProperty ListViewProperty =
            DependencyProperty.Register(
                nameof (ListView),
                typeof(ListView),
                typeof(SearchResultsViewDragManager),
                new UIPropertyMetadata(null));

        public ListView ListView
        {
            get => (ListView)GetValue(ListViewProperty);
            set => SetValue(ListViewProperty, value);
        }
        #endregion

        #region IDragSourceAdvisor Members

        public UIElement SourceUI { get; set; }

        /// <summary>
        /// Copy and Move are both offered; the target chooses the effect.
        /// </summary>
        public DragDropEffects SupportedEffects => DragDropEffects.Copy | DragDropEffects.Move;

        /// <summary>
        /// Dragging starts only when at least one row is selected.
        /// </summary>
        public bool IsDraggable([NotNull] UIElement dragElt) => ListView.SelectedItems.Count > 0;

        public UIElement GetTopContainer() => Application.Current.MainWindow.Content as UIElement;
        #endregion

        /// <summary>
        /// Freezable requires this override so WPF can create copies of the manager.
        /// </summary>
        protected override Freezable CreateInstanceCore() => new SearchResultsViewDragManager();
    }
}
