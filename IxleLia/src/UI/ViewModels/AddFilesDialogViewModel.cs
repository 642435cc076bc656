/*
 * The "add songs" window: the user picks files or a folder, which are added to the library (and
 * to the collection selected when the window was opened); the window then closes.
 */
using System;
using System.Windows.Input;
using IxleLia.Framework.UI;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    public class AddFilesDialogViewModel : DialogViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly IAddFilesService _addFilesService;
        /// <summary>
        /// Fixed when the window opens and passed unchanged to every add, whether of files or of a
        /// folder.
        /// </summary>
        private readonly Guid? _collectionId;

        public AddFilesDialogViewModel(IDialogService dialogService, IAddFilesService addFilesService, Guid? collectionId)
        {
            _dialogService = dialogService;
            _addFilesService = addFilesService;
            _collectionId = collectionId;
        }

        public ICommand AddFilesCommand => Commands.GetOrCreateCommand(HandleAddFiles);

        public ICommand AddFolderCommand => Commands.GetOrCreateCommand(HandleAddFolder);

        /// <summary>
        /// Cancel closes with false; only the two add paths close with true, after handing the
        /// user's choice to the add service.
        /// </summary>
        public ICommand CancelCommand => Commands.GetOrCreateCommand(() => Close(false));

        private void HandleAddFiles()
        {
            // Adding and closing both sit in the WhenHasValue callback, so the window closes only
            // together with an add of the chosen files, and the add call is made before the close.
            _dialogService.ShowChooseFilesDialog(CommonConstants.AudioFileExtensionsFilterSpecification, true)
                .WhenHasValue(files =>
                {
                    _addFilesService.AddFiles(files, _collectionId);
                    Close(true);
                });
        }

        private void HandleAddFolder()
        {
            // Same flow as adding files, but one chosen folder goes to AddFolder with the same
            // collection id.
            _dialogService.ShowChooseFolderDialog("Choose a folder of songs to add", false)
                .WhenHasValue(folder =>
                {
                    _addFilesService.AddFolder(folder, _collectionId);
                    Close(true);
                });
        }
    }
}
