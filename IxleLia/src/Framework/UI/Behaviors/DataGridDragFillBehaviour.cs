/*
 * Lets the user drag from the bottom-right corner of an editable cell to copy that cell's value
 * into other rows of the same column. Mouse-down on the corner records the start cell and drives
 * the grid's own selection logic through a non-public DataGrid method found by reflection. Each
 * selection change during the fill drops cells from other columns and pastes the start value into
 * every selected cell. Mouse-up applies the value once more and resets the state.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Xaml.Behaviors;
using IxleLia.Framework.Extensions;
using Cursor = System.Windows.Input.Cursor;
using Point = System.Windows.Point;

namespace IxleLia.Framework.UI.Behaviors
{
	public class DataGridDragFillBehaviour : Behavior<DataGrid>
	{
		public static readonly DependencyProperty CursorProperty = DependencyProperty.Register(
			"Cursor", typeof (Cursor), typeof (DataGridDragFillBehaviour), new PropertyMetadata(default(Cursor)));

		private bool _isFilling;
		private DataGridCell _startCell;
		/// <summary>
		/// Looked up once for the type. The static constructor throws if DataGrid has no such
		/// non-public instance method, so the behaviour fails when the type is first used rather
		/// than during a drag.
		/// </summary>
		private static MethodInfo _handleSelectionForCellInputMethod;

		static DataGridDragFillBehaviour()
		{
			_handleSelectionForCellInputMethod = typeof(DataGrid).GetMethod("HandleSelectionForCellInput", BindingFlags.NonPublic | BindingFlags.Instance);

			if (_handleSelectionForCellInputMethod == null)
			{
				throw new IxleLiaException("The HandleSelectionForCellInput method was not found on DataGrid");
			}
		} 

		public Cursor Cursor
		{
			get { return (Cursor) GetValue(CursorProperty); }
			set { SetValue(CursorProperty, value); }
		}

		protected override void OnAttached()
		{
			AssociatedObject.QueryCursor += HandleQueryCursor;
			AssociatedObject.PreviewMouseDown += HandleMouseDown;
			AssociatedObject.PreviewMouseMove += HandleMouseMove;
			AssociatedObject.PreviewMouseUp += HandleMouseUp;
			AssociatedObject.SelectedCellsChanged += HandleSelectedCellsChanged;
		}

		private void HandleSelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
		{
			if (!_isFilling)
			{
				return;
			}

			// Keeps the fill inside the start cell's column by deselecting newly added cells from
			// any other column before values are written.
			var cellsToRemove = e.AddedCells.Where(c => c.Column != _startCell.Column).ToList();
			AssociatedObject.SelectedCells.RemoveRange(cellsToRemove);

			ProcessSelectionChange();
		}

		private void HandleQueryCursor(object sender, QueryCursorEventArgs e)
		{
			if (_isFilling || GetDragCell(e) != null)
			{
				e.Cursor = Cursor;
			}
		}

		private DataGridCell GetDragCell(MouseEventArgs e)
		{
			var cell = GetHitCell(e);
			if (cell == null)
			{
				return null;
			}

			var position = e.GetPosition(cell);
			// The handle is a 15 by 15 pixel zone at the cell's bottom-right. For a 100 by 30
			// cell, the point (90, 20) qualifies because 90 > 85 and 20 > 15, while (90, 10) does
			// not.
			if (position.X > cell.ActualWidth - 15 && position.Y > cell.ActualHeight - 15)
			{
				// Read-only cells return null, so neither the cursor nor mouse-down treats them as
				// a fill source.
				if (cell.IsReadOnly)
				{
					return null;
				}

				return cell;
			}

			return null;
		}

		private DataGridCell GetHitCell(MouseEventArgs e)
		{
			var hit = AssociatedObject.InputHitTest(e.GetPosition(AssociatedObject));
			if (hit == null)
			{
				return null;
			}

			var cell = hit as DataGridCell;
			if (cell != null)
			{
				return cell;
			}

			// The hit element is usually something inside the cell's template, so the visual tree
			// is walked upward to the owning cell.
			cell = VisualTreeUtility.TryFindParent<DataGridCell>(hit as DependencyObject);
			return cell;
		}

		private void HandleMouseMove(object sender, MouseEventArgs e)
		{
		}

		private void HandleMouseDown(object sender, MouseButtonEventArgs e)
		{
			var dragCell = GetDragCell(e);
			if (dragCell == null)
			{
				return;
			}

			_isFilling = true;
			_startCell = dragCell;

			InvokeDataGridHandleSelectionForCellInput(dragCell);
			// Marking the preview event handled keeps ordinary handlers from acting on the press
			// after the selection has been set.
			e.Handled = true;
		}

		private void InvokeDataGridHandleSelectionForCellInput(DataGridCell cell)
		{
			// The arguments are the cell, whether no element currently holds mouse capture, and
			// two flags set to true.
			_handleSelectionForCellInputMethod.Invoke(AssociatedObject, new object[]
			{
				cell,
				Mouse.Captured == null,
				true,
				true
			});
		}

		private void HandleMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (!_isFilling)
			{
				return;
			}

			ProcessSelectionChange();

			_isFilling = false;
			_startCell = null;
		}

		private void ProcessSelectionChange()
		{
			// The value is taken through the column's copy path and written through its paste
			// path, so a copy-and-paste conversion applies. The start cell is part of the
			// selection and receives its own value back.
			var startValue = _startCell.Column.OnCopyingCellClipboardContent(_startCell.DataContext);
			foreach (var cell in AssociatedObject.SelectedCells)
			{
				cell.Column.OnPastingCellClipboardContent(cell.Item, startValue);
			}

			var grid = VisualTreeUtility.TryFindParent<DataGrid>(_startCell);
			// Commits pending edits on the grid that contains the start cell; nothing happens if
			// no parent DataGrid is found.
			grid?.CommitEdit();
		}
	}
}
