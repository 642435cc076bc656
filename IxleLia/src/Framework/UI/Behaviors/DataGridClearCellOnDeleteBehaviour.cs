/*
 * Handles the Delete command on the grid by passing an empty string to each selected cell's column
 * paste handling, which clears the cells' values.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;

namespace IxleLia.Framework.UI.Behaviors
{
	public class DataGridClearCellOnDeleteBehaviour : Behavior<DataGrid>
	{
		protected override void OnAttached()
		{
		    AssociatedObject.CommandBindings.Add(new CommandBinding(ApplicationCommands.Delete, HandleDelete));
		}

		private void HandleDelete(object sender, ExecutedRoutedEventArgs e)
		{
            foreach (var cell in AssociatedObject.SelectedCells)
            {
                cell.Column.OnPastingCellClipboardContent(cell.Item, string.Empty);
            }
            
        }
	}
}
