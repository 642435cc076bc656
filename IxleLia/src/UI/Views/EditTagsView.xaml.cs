using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using IxleLia.Features.TagEditing;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for EditTagsView.xaml
    /// </summary>
    public partial class EditTagsView : UserControl
    {
        public EditTagsView()
        {
            InitializeComponent();
        }

        private void BeginEditFile(object sender, DataGridBeginningEditEventArgs e)
        {
            // Rows flagged read-only cancel the edit before it starts, so their cells can't be
            // changed from the grid.
            if (((EditableTrackTagsModel)e.Row.Item).IsReadOnly) {
                e.Cancel = true;
            }
        }

        private void FileNameColumn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Clicking the file name cell opens the folder that holds the track's file.
            ShellHelpers.ShowFileInFolder(((EditableTrackTagsModel)((DataGridCell)sender).DataContext).FileName);
        }

        private void dtGrid_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
        }

        private void DataGridExtended_CurrentCellChanged(object sender, EventArgs e)
        {
            // Committing the whole row on each cell move pushes edits to the model without the
            // user pressing Enter.
            DataGrid.CommitEdit(DataGridEditingUnit.Row, true);
        }
    }
}
