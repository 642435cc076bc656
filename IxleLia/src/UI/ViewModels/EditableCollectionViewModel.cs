/*
 * A collection the user made: it can be renamed in place (StartRename, then CommitRename or
 * CancelRename) and deleted from its library. A new name is saved and announced with a
 * LibraryChangedMessage so every library list shows it.
 */
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Messages;
using IxleLia.Projections;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    internal class EditableCollectionViewModel : CollectionViewModel
    {
        private readonly Messenger _messenger;
        private bool _isEditing;
        private string _editName;

        public EditableCollectionViewModel(CollectionInfo collectionInfo, ICollectionManager collectionManager, ScopedMessenger localMessenger, Messenger messenger)
            : base(collectionInfo, collectionManager, localMessenger)
        {
            _messenger = messenger;
        }

        public bool IsEditing
        {
            get { return _isEditing; }
            set { SetValue(() => IsEditing, ref _isEditing, value); }
        }

        public string EditName
        {
            get { return _editName; }
            set { SetValue(() => EditName, ref _editName, value); }
        }

        public ICommand StartRenameCommand => Commands.GetOrCreateCommand(StartRename);

        public ICommand CommitRenameCommand => Commands.GetOrCreateCommand(CommitRename);

        public ICommand CancelRenameCommand => Commands.GetOrCreateCommand(() => IsEditing = false);

        public void StartRename()
        {
            EditName = Name;
            IsEditing = true;
        }

        public void CommitRename()
        {
            if (!IsEditing)
            {
                return;
            }

            IsEditing = false;
            var newName = EditName?.Trim();
            if (string.IsNullOrEmpty(newName) || newName == Name)
            {
                return;
            }

            // The stored name is cut to the column's length, so the list shows what is saved.
            CollectionInfo.Name = newName.Length > Collection.MaxNameLength ? newName.Substring(0, Collection.MaxNameLength) : newName;
            RaisePropertyChanged(nameof(Name));

            var collectionId = CollectionInfo.Id;
            var name = CollectionInfo.Name;
            Task.Factory.StartNew(() => _collectionManager.RenameCollection(collectionId, name), CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Tracing.TraceHandledError("Could not rename collection " + name, t.Exception);
                    }

                    _messenger.Publish(new LibraryChangedMessage());
                }, TaskScheduler.Default);
        }
    }
}
