using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Services;
using IxleLia.UI.GlobalEventHandlers;
using IxleLia.UI.ViewModels;
using MahApps.Metro.IconPacks;
using Autofac;
using Xunit;

namespace IxleLia.Tests.Library
{
    [Collection("Startup")]
    public class MissingFilesTests : LibraryFixture
    {
        [Fact]
        public void A_moved_file_is_found_by_the_scan_and_resolved_by_its_new_folder()
        {
            var oldPath = CreateFile("Old", "Moby - Porcelain.mp3");
            var present = CreateFile("Old", "Intro.mp3");
            var song = SaveSongs(new[] { oldPath, present })[0].Song;
            var newFolder = Path.Combine(Root, "New");
            Directory.CreateDirectory(Path.Combine(newFolder, "Moby"));
            var newPath = Path.Combine(newFolder, "Moby", "Moby - Porcelain.mp3");
            File.Move(oldPath, newPath);

            var missingFilesService = Container.Resolve<IMissingFilesService>();
            var dialogs = new AnsweringDialogService { Folder = newFolder };
            var handler = new ScanForMovedOrDeletedFilesCommandHandler(Messenger, dialogs, CollectionManager, missingFilesService, new RecordingQueue(),
                () => new MissingFilesResolutionDialogViewModel(missingFilesService, dialogs));

            typeof(ScanForMovedOrDeletedFilesCommandHandler).GetMethod("HandleMessage", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(handler, new object[] { new ScanForMovedOrDeletedFilesCommand() });

            var dialog = Assert.IsType<MissingFilesResolutionDialogViewModel>(dialogs.ShownDialog);
            Assert.Equal(new[] { oldPath }, dialog.MissingFiles.Select(f => f.FileName));

            dialog.LocateFolderCommand.Execute(null);

            Assert.True(dialogs.Informed.Wait(TimeSpan.FromSeconds(20)));
            Assert.Equal("1 of 1 missing files were found.", dialogs.Information);
            Assert.Equal(newPath, CollectionManager.GetSong(song.ID).File);
            Assert.Empty(missingFilesService.MissingFiles);
            Assert.Equal(true, dialog.DialogResult);
        }

        /// <summary>
        /// Answers the dialogs the way the user would: waits for the scan, picks the folder.
        /// </summary>
        private class AnsweringDialogService : IDialogService
        {
            public string Folder { get; set; }
            public DialogViewModel ShownDialog { get; private set; }
            public string Information { get; private set; }
            public ManualResetEventSlim Informed { get; } = new ManualResetEventSlim();

            public void ShowOperationProgress(IOperationProgressSource progressSource)
            {
                SpinWait.SpinUntil(() => progressSource.IsCompleted, TimeSpan.FromSeconds(20));
            }

            public bool? ShowDialogForViewModel(DialogViewModel viewModel)
            {
                ShownDialog = viewModel;
                return null;
            }

            public Maybe<string> ShowChooseFolderDialog(string description, bool allowMakeNewFolder) => Folder;

            public bool? ShowInformation(string message, string subText = null)
            {
                Information = message;
                Informed.Set();
                return true;
            }

            public Maybe<IList<string>> ShowChooseFilesDialog(string filter, bool allowMultipleSelection) => throw new NotSupportedException();
            public Maybe<string> ShowSaveFileDialog(string defaultFileName, string filter = "All Files|*.*") => throw new NotSupportedException();
            public void ShowErrorMessage(string message) => throw new NotSupportedException(message);
            public void ShowWarningMessage(string message) => throw new NotSupportedException(message);
            public bool? ShowDialog(Window dialog) => throw new NotSupportedException();
            public bool? ShowConfirm(string prompt) => throw new NotSupportedException();
            public bool? ShowConfirm(string prompt, string acceptButtonText) => throw new NotSupportedException();
            public bool? ShowConfirm(string prompt, PackIconMaterialKind materialsIconKind, string subText = null, string acceptButtonText = null, string cancelButtonText = null) => throw new NotSupportedException();
            public void ShowWindowForViewModel(DialogViewModel viewModel, Thickness? sectionBorderPadding = null) => throw new NotSupportedException();
            public void LaunchUri(string uri) => throw new NotSupportedException();
            public bool? ShowTraktorOpenDialog(string cancelButtonText = "Cancel") => throw new NotSupportedException();
            public void ShowProgressAndReportErrors(System.Threading.Tasks.Task task, string operationText) => throw new NotSupportedException();
        }
    }
}
