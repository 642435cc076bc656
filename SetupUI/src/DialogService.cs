/*
 * Shows errors as message boxes titled after the owner window when one is set, returns the folder
 * picker's choice as a Maybe, and shows other windows modally under the owner.
 */
using System.Windows;
using SetupUI.Framework;
using Forms = System.Windows.Forms;

namespace SetupUI
{
	/// <summary>
	/// Shows the dialogs over the setup window once it is set as the owner.
	/// </summary>
	public class DialogService : IDialogService
	{
		public Window Owner { get; set; }

		public MessageBoxResult ShowError(string message, MessageBoxButton buttons)
		{
			return Owner != null
				? MessageBox.Show(Owner, message, Owner.Title, buttons, MessageBoxImage.Error)
				: MessageBox.Show(message, "", buttons, MessageBoxImage.Error);
		}

		public Maybe<string> ShowChooseFolderDialog(string dialogTitle, bool showNewFolderButton, string initialFolder)
		{
			using (var dialog = new Forms.FolderBrowserDialog { Description = dialogTitle, ShowNewFolderButton = showNewFolderButton, SelectedPath = initialFolder })
			{
				// Cancelling the picker gives Maybe.Empty, and a null path would also convert to
				// Empty.
				return dialog.ShowDialog() == Forms.DialogResult.OK ? dialog.SelectedPath : Maybe<string>.Empty;
			}
		}

		public bool? ShowDialog(Window dialog)
		{
			dialog.Owner = Owner;
			return dialog.ShowDialog();
		}
	}
}
