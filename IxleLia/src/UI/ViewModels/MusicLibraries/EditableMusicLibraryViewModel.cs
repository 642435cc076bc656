/*
 * A library whose collections the user manages: a new collection is added after the last one,
 * and the selected collection can be deleted once the user confirms. Both are saved at once and
 * announced with a LibraryChangedMessage, so every library list reloads its collections.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Projections;
using IxleLia.Services;
using MahApps.Metro.IconPacks;

namespace IxleLia.UI.ViewModels.MusicLibraries
{
    internal abstract class EditableMusicLibraryViewModel : MusicLibraryViewModel
    {
        /// <summary>
        /// Every collection made by HandleCreateCollection starts with this same name.
        /// </summary>
        public const string NewCollectionName = "New Playlist";

        /// <summary>
        /// The application-wide messenger, used for LibraryChangedMessage; selection messages go
        /// through the scoped _localMessenger instead.
        /// </summary>
        protected readonly Messenger _messenger;
        protected readonly IDialogService _dialogService;
        private readonly IExportService _exportService;

        protected EditableMusicLibraryViewModel(LibraryTypes libraryType, string name, ICollectionManager collectionManager, ScopedMessenger localMessenger,
            Messenger messenger, IDialogService dialogService, IExportService exportService)
            : base(libraryType, name, collectionManager, localMessenger)
        {
            _messenger = messenger;
            _dialogService = dialogService;
            _exportService = exportService;
        }

        public override bool IsEditable => true;

        public ICommand CreateCollectionCommand => Commands.GetOrCreateCommand(HandleCreateCollection);

        public ICommand DeleteSelectedCollectionCommand => Commands.GetOrCreateCommand(HandleDeleteSelectedCollection);

        /// <summary>
        /// Renaming applies only to an EditableCollectionViewModel; with no selection or any other
        /// kind of collection selected, the command does nothing.
        /// </summary>
        public ICommand RenameSelectedCollectionCommand => Commands.GetOrCreateCommand(() => (SelectedCollection as EditableCollectionViewModel)?.StartRename());

        public ICommand ExportSelectedCollectionCommand => Commands.GetOrCreateCommand(HandleExportSelectedCollection);

        /// <summary>
        /// The error scheduler is taken from the thread that runs the command, so the error message
        /// is shown on that thread and not on the export task's thread.
        /// </summary>
        public ICommand ExportLibraryCommand => Commands.GetOrCreateCommand(() => _exportService.ExportLibrary()
            .OnError(t => _dialogService.ShowErrorMessage("Export failed."), TaskScheduler.FromCurrentSynchronizationContext()));

        private void HandleExportSelectedCollection()
        {
            // Read once, so the id and the name passed to the export belong to the same
            // collection.
            var collection = SelectedCollection;
            if (collection == null)
            {
                return;
            }

            _exportService.ExportCollection(collection.CollectionInfo.Id, collection.Name)
                .OnError(t => _dialogService.ShowErrorMessage("Export failed."), TaskScheduler.FromCurrentSynchronizationContext());
        }

        public void HandleCreateCollection()
        {
            // The new collection goes after the last stored one: sequences 0, 1 and 4 give 5.
            // Smart collections are skipped, and with no others DefaultIfEmpty gives 0; a
            // collection with Sequence -1 also gives 0.
            var sequence = Collections.Where(c => !c.IsSmartCollection).Select(c => c.Sequence + 1).DefaultIfEmpty(0).Max();
            // The insert runs on the DatabaseUpdate scheduler rather than the calling thread; a
            // failure is only traced.
            Task.Factory.StartNew(() => _collectionManager.AddCollection(NewCollectionName, LibraryType, sequence),
                    CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate)
                .OnError(t => Tracing.TraceHandledError("Could not create a collection", t.Exception), TaskScheduler.Default);
        }

        public void HandleDeleteSelectedCollection()
        {
            // The type pattern also turns away a null selection.
            if (!(SelectedCollection is EditableCollectionViewModel collection))
            {
                return;
            }

            var confirmed = _dialogService.ShowConfirm("Delete Playlist", PackIconMaterialKind.Delete,
                $"Are you sure you want to delete the playlist '{collection.Name}'? The songs stay in your library.", "Delete Playlist", "Cancel");
            // Only an explicit true goes on; Cancel or closing the confirmation keeps the
            // playlist.
            if (confirmed != true)
            {
                return;
            }

            var collectionId = collection.CollectionInfo.Id;
            // Runs on the DatabaseUpdate scheduler; the continuation publishes
            // LibraryChangedMessage whether the delete succeeded or faulted, so the library lists
            // reload and show what the database now holds.
            Task.Factory.StartNew(() => _collectionManager.DeleteCollection(collectionId), CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Tracing.TraceHandledError("Could not delete collection " + collection.Name, t.Exception);
                    }

                    _messenger.Publish(new LibraryChangedMessage());
                }, TaskScheduler.Default);

            // The library itself takes the selection, so the results no longer show the deleted
            // collection.
            collection.IsSelected = false;
            // The base setter publishes the whole-library selection only when the library was not
            // already selected; if it was, it returns early and nothing is published.
            IsSelected = true;
        }

        /// <summary>
        /// Stored collections of an editable library get EditableCollectionViewModel, which is the
        /// type that rename and delete check for.
        /// </summary>
        protected override CollectionViewModel CreateCollectionViewModel(CollectionInfo collectionInfo)
        {
            return new EditableCollectionViewModel(collectionInfo, _collectionManager, _localMessenger, _messenger);
        }
    }
}
