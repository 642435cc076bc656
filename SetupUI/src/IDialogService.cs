using System.Windows;
using SetupUI.Framework;

namespace SetupUI
{
	/// <summary>
	/// The dialogs the view model opens: errors, the folder picker and its own windows.
	/// </summary>
	public interface IDialogService
	{
		MessageBoxResult ShowError(string message, MessageBoxButton buttons);

		Maybe<string> ShowChooseFolderDialog(string dialogTitle, bool showNewFolderButton, string initialFolder);

		bool? ShowDialog(Window dialog);
	}
}
