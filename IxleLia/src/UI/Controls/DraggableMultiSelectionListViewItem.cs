/*
 * Moves single-item selection for an item that is already selected from the mouse press to the
 * mouse release. This lets a drag begin without collapsing a multi-selection. A release within one
 * second after a double-click does not repeat the selection.
 */
using System;
using System.Windows.Controls;
using System.Windows.Input;

namespace IxleLia.UI.Controls
{
	public class DraggableMultiSelectionListViewItem : ListViewItem
	{
		private bool _ignoreNextRelease;
		private DateTime _ignoreStartTime = DateTime.MinValue;
		private static readonly TimeSpan IgnoreTimeout = TimeSpan.FromSeconds(1);

		private bool ShouldIgnore => _ignoreNextRelease && (DateTime.Now - _ignoreStartTime < IgnoreTimeout);

		protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			// Pressing on a selected item without Ctrl does nothing here, so the current selection
			// survives the start of a drag.
			if (IsSelected && !IsCtrlPressed())
				return;

			base.OnMouseLeftButtonDown(e);
		}

		private static bool IsCtrlPressed()
		{
			return (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
		}

		protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
		{
			// When the release is not being ignored and Ctrl is up, the base press handling runs
			// at release instead. The flag is cleared on every release.
			if (!ShouldIgnore && !IsCtrlPressed())
				base.OnMouseLeftButtonDown(e);

			_ignoreNextRelease = false;
			base.OnMouseLeftButtonUp(e);
		}

		protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
		{
			// After a double-click at time T, the next release is ignored only if it comes before
			// T plus one second.
			_ignoreNextRelease = true;
			_ignoreStartTime = DateTime.Now;

			base.OnMouseDoubleClick(e);
		}
	}
}
