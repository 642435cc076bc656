/*
 * The dialog listing the library songs whose files are missing. For the selected entries (or
 * all of them when none is selected) the user can delete the songs from the library, point one
 * song at its file, or name a folder the files were moved to. The dialog closes once the list
 * is empty.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using IxleLia.Domain;
using IxleLia.Framework.Collections;
using IxleLia.Framework.UI;
using IxleLia.Services;
using MahApps.Metro.IconPacks;

namespace IxleLia.UI.ViewModels
{
    public class MissingFilesResolutionDialogViewModel : DialogViewModel
    {
        private readonly IMissingFilesService _missingFilesService;
        private readonly IDialogService _dialogService;

        public MissingFilesResolutionDialogViewModel(IMissingFilesService missingFilesService, IDialogService dialogService)
        {
            _missingFilesService = missingFilesService;
            _dialogService = dialogService;
            Selection = new ItemSelection<MissingFile>();
            // Subscribes to the service's own list so that the dialog closes itself once the
            // resolutions have emptied it; HandleMissingFilesChanged removes the subscription at
            // that point.
            MissingFiles.CollectionChanged += HandleMissingFilesChanged;
        }

        /// <summary>
        /// This is the service's collection itself, so a resolution made through the service
        /// changes what the dialog lists and raises HandleMissingFilesChanged.
        /// </summary>
        public BulkUpdateObservableCollection<MissingFile> MissingFiles => _missingFilesService.MissingFiles;

        public ItemSelection<MissingFile> Selection { get; }

        public ICommand DeleteCommand => Commands.GetOrCreateCommand(HandleDelete);

        public ICommand LocateFileCommand => Commands.GetOrCreateCommand(HandleLocateFile);

        public ICommand LocateFolderCommand => Commands.GetOrCreateCommand(HandleLocateFolder);

        public ICommand CloseCommand => Commands.GetOrCreateCommand(() => Close(true));

        /// <summary>
        /// ToList takes a snapshot, so later changes to the list or the selection do not alter the
        /// set being acted on. For example, 3 selected of 10 listed acts on those 3; with none
        /// selected it acts on all 10.
        /// </summary>
        private IList<MissingFile> SelectedOrAll => Selection.Any() ? Selection.ToList() : MissingFiles.ToList();

        private void HandleDelete()
        {
            var files = SelectedOrAll;
            // An empty list means there is nothing to delete, so no confirmation is asked for.
            if (files.Count == 0)
            {
                return;
            }

            var confirmed = _dialogService.ShowConfirm("Remove Songs", PackIconMaterialKind.Delete,
                $"Are you sure you want to remove these {files.Count} songs from your library?", "Remove Songs", "Cancel");
            // ShowConfirm gives a nullable bool; only an explicit true deletes, so Cancel or
            // closing the confirmation leaves the songs in the library.
            if (confirmed == true)
            {
                _missingFilesService.ResolveByDeleting(files);
            }
        }

        private void HandleLocateFile()
        {
            // A single file can be pointed at only one path, so only the first selected entry (or
            // the first listed) is resolved; any others stay missing.
            var file = SelectedOrAll.FirstOrDefault();
            if (file == null)
            {
                return;
            }

            _dialogService.ShowChooseFilesDialog(CommonConstants.AudioFileExtensionsFilterSpecification, false)
                .WhenHasValue(paths =>
                {
                    // Only the first chosen path is used, and an empty choice changes nothing.
                    if (paths.Count > 0)
                    {
                        _missingFilesService.ResolveBySpecifyingFile(file, paths[0]);
                    }
                });
        }

        private void HandleLocateFolder()
        {
            var files = SelectedOrAll;
            if (files.Count == 0)
            {
                return;
            }

            _dialogService.ShowChooseFolderDialog("Choose the folder the missing files were moved to", false)
                .WhenHasValue(async folder =>
                {
                    // found is the number of the given files located in the chosen folder; the
                    // message is shown after the search ends and compares it with the number asked
                    // for, for example "7 of 10".
                    var found = await _missingFilesService.ResolveBySpecifyingNewFolder(files, folder);
                    _dialogService.ShowInformation($"{found} of {files.Count} missing files were found.");
                });
        }

        /// <summary>
        /// Runs on every change of the list, but acts only when the last entry is gone;
        /// unsubscribing first means a closed dialog is no longer called by the shared list.
        /// </summary>
        private void HandleMissingFilesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (MissingFiles.Count == 0)
            {
                MissingFiles.CollectionChanged -= HandleMissingFilesChanged;
                Close(true);
            }
        }
    }
}
