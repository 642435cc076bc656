/*
 * Handles the Paste command on the grid by writing the clipboard's text into every selected cell
 * through each column's paste handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.Framework.UI.Behaviors
{
	public class DataGridPasteBehaviour : Behavior<DataGrid>
	{
		protected override void OnAttached()
		{
			AssociatedObject.CommandBindings.Add(new CommandBinding(ApplicationCommands.Paste, HandlePaste));
		}

		private void HandlePaste(object sender, ExecutedRoutedEventArgs e)
		{
			var data = Clipboard.GetText();

			// Empty or missing clipboard text leaves the grid untouched. Otherwise the trimmed
			// text goes, unsplit, into each cell, so multi-line or tab-separated text is not
			// spread across rows or columns.
			if (string.IsNullOrEmpty(data))
			{
				return;
			}

			data = data.Trim();

			foreach (var cell in AssociatedObject.SelectedCells)
			{
                    cell.Column.OnPastingCellClipboardContent(cell.Item, data);
			}
		}
	}
}
