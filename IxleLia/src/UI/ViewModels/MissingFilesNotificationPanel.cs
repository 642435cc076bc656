/*
 * The notification shown when songs were found whose files are missing; it opens the dialog
 * that resolves them.
 */
using System;
using System.Windows.Input;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    internal class MissingFilesNotificationPanel : NotificationPanelViewModel
    {
        private readonly IMissingFilesService _missingFilesService;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Called only when the user asks to resolve, so no dialog view model is made when the
        /// panel is created.
        /// </summary>
        private readonly Func<MissingFilesResolutionDialogViewModel> _dialogFactory;

        public MissingFilesNotificationPanel(IMissingFilesService missingFilesService, IDialogService dialogService, Func<MissingFilesResolutionDialogViewModel> dialogFactory)
        {
            _missingFilesService = missingFilesService;
            _dialogService = dialogService;
            _dialogFactory = dialogFactory;
        }

        /// <summary>
        /// Read from the service's shared list on each access, so it gives the count at the moment
        /// the view reads it.
        /// </summary>
        public int MissingFilesCount => _missingFilesService.MissingFiles.Count;

        /// <summary>
        /// The panel closes before anything else, so it goes away even if the list has emptied
        /// since it was shown; the resolution dialog then opens only while at least one missing
        /// file is still listed.
        /// </summary>
        public ICommand ResolveCommand => Commands.GetOrCreateCommand(() =>
        {
            Close();
            if (_missingFilesService.MissingFiles.Count > 0)
            {
                _dialogService.ShowDialogForViewModel(_dialogFactory());
            }
        });
    }
}
