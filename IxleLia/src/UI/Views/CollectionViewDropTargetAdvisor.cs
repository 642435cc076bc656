using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using IxleLia.Domain;
using IxleLia.Framework.UI.DragDrop;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Decides drag effects and drop handling for a playlist: song data is added or moved, and
    /// files and folders are queued for analysis.
    /// </summary>
    public class CollectionViewDropTargetAdvisor : DropTargetAdvisorBase
    {
        public static readonly DependencyProperty ViewModelProperty =
            DependencyProperty.Register("ViewModel", typeof(CollectionViewModel), typeof(CollectionViewDropTargetAdvisor), new UIPropertyMetadata(null));

        public static readonly DependencyProperty ListViewModelProperty =
            DependencyProperty.Register("ListViewModel", typeof(MusicLibraryListViewModel), typeof(CollectionViewDropTargetAdvisor), new UIPropertyMetadata(null));

        public CollectionViewDropTargetAdvisor()
        {
            // Feedback is placed without the mouse offset.
            ApplyMouseOffset = false;
        }

        public CollectionViewModel ViewModel
        {
            get => (CollectionViewModel)GetValue(ViewModelProperty);
            set => SetValue(ViewModelProperty, value);
        }

        internal MusicLibraryListViewModel ListViewModel
        {
            get => (MusicLibraryListViewModel)GetValue(ListViewModelProperty);
            set => SetValue(ListViewModelProperty, value);
        }

        public override bool IsValidDataObject(IDataObject obj)
        {
            // Song data is always accepted; dropped files only while analysis is enabled.
            return obj.GetDataPresent(DataFormatIdentifiers.Songs) ||
                   ListViewModel.IsAnalysisEnabled &&
                   obj.GetDataPresent(DataFormats.FileDrop);
        }

        public override DragDropEffects UpdateEffects(IDataObject obj, DragDropEffects effects, DragDropEffects allowedEffects)
        {
            // can't drop into smart playlists
            if (ViewModel.IsSmartCollection)
            {
                return DragDropEffects.None;
            }

            // File drops are checked before the move test, so files are only ever copied, never
            // moved.
            if (obj.GetDataPresent(DataFormats.FileDrop))
            {
                return ListViewModel.IsAnalysisEnabled
                           ? DragDropEffects.Copy
                           : DragDropEffects.None;
            }

            // A move needs the source to allow it, a permitted target and the Shift key held;
            // anything else falls back to Copy.
            if ((allowedEffects & DragDropEffects.Move) == DragDropEffects.Move && MoveIsPermitted() && IsMoveOperation())
            {
                return DragDropEffects.Move;
            }

            return DragDropEffects.Copy;
        }

        public override void OnDropCompleted(IDataObject obj, Point dropPoint)
        {
            // Smart playlists ignore drops even if an effect slipped through, matching
            // UpdateEffects.
            if (ViewModel.IsSmartCollection) return;

            var cursor = Mouse.OverrideCursor;
            // The previous cursor is saved so the finally block restores it even if adding songs
            // throws.
            Mouse.OverrideCursor = Cursors.Wait;

            try
            {
                if (obj.GetData(DataFormats.FileDrop, true) is string[] files)
                {
                    var paths = DragPathInfo.GetValidDragPaths(files).ToList();
                    // Analysis is queued at Background priority so the drag operation returns and
                    // the cursor resets before the work starts.
                    Dispatcher.CurrentDispatcher.BeginInvoke(
                        new Action(() => ProcessFileDrop(paths)),
                        DispatcherPriority.Background);
                }

                // A drop with files but no song data returns here after queuing analysis.
                if (!(obj.GetData(DataFormatIdentifiers.Songs) is IEnumerable<QueuedFile> data)) return;

                ViewModel.AddSongs(data);
                // The songs are removed from the source playlist only after being added here, so a
                // move never loses them.
                if (IsMoveOperation() && MoveIsPermitted())
                {
                    ListViewModel.SelectedMusicLibrary.SelectedCollection.RemoveSongs(data);
                }
            }
            finally
            {
                Mouse.OverrideCursor = cursor;
            }
        }

        /// <summary>
        /// Files and folders are split by IsDirectory and sent to separate analysis calls, both
        /// tagged with this playlist's library type and id.
        /// </summary>
        private void ProcessFileDrop(IList<DragPathInfo> pathInfos)
        {
            ListViewModel.AnalyzeFiles(pathInfos.Where(p => !p.IsDirectory).Select(p=> p.Path), ViewModel.CollectionInfo.LibraryType, ViewModel.CollectionInfo.Id);
            ListViewModel.AnalyzeFolders(pathInfos.Where(p => p.IsDirectory).Select(p=> p.Path), ViewModel.CollectionInfo.LibraryType, ViewModel.CollectionInfo.Id);
        }

        private bool MoveIsPermitted()
        {
            // A move is refused for smart playlists, when no library is selected, when the library
            // itself is selected rather than a playlist, or when source and target are the same
            // playlist.
            return !ViewModel.IsSmartCollection && ListViewModel.SelectedMusicLibrary != null && !ListViewModel.SelectedMusicLibrary.IsSelected && !ReferenceEquals(ViewModel, ListViewModel.SelectedMusicLibrary.SelectedCollection);
        }

        private bool IsMoveOperation() => (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;

        public override UIElement GetVisualFeedback(IDataObject obj)
        {
            if (ViewModel.IsSmartCollection) return base.GetVisualFeedback(obj);

            return new DropFeedbackControl
            {
                TargetName = ViewModel.Name,
                IsMovePermitted = MoveIsPermitted() && obj.GetDataPresent(DataFormatIdentifiers.Songs)
            };
        }
    }
}
