/*
 * The "rename files" panel of the tag editor: the user picks the tags (Artist and Title at first)
 * whose values, joined by " - ", become each loaded track's file name.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    public class EditTagsRenameFilesViewModel : ViewModel
    {
        private readonly EditTagsViewModel _parent;

        public EditTagsRenameFilesViewModel(EditTagsViewModel parent)
        {
            _parent = parent;
            Columns = parent.GetTagSelectorListItems();
            foreach (var column in Columns)
            {
                column.IsSelected = column.Label == "Artist" || column.Label == "Title";
            }

            ColumnNames = new ObservableCollection<string>(Columns.Select(c => c.Label));
            SelectedColumnNames = new ExtendedObservableCollection<string>(Columns.Where(col => col.IsSelected).Select(c => c.Label));
        }

        public IList<TagSelectorListItem> Columns { get; }

        public ObservableCollection<string> ColumnNames { get; }

        public ExtendedObservableCollection<string> SelectedColumnNames { get; }

        public ICommand SelectedColumnsChangedCommand => Commands.GetOrCreateCommand<List<object>>(OnSelectedColumnsChanged);

        /// <summary>
        /// Renaming needs at least one tag to build the names from.
        /// </summary>
        public ICommand RenameFilesCommand => Commands.GetOrCreateCommand(HandleRenameFiles, EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => SelectedColumnNames.Count > 0));

        private void OnSelectedColumnsChanged(List<object> oldItems)
        {
            // Unlike replacing, renaming joins the tags in the order they were picked.
            var newItems = SelectedColumnNames.ToList();
            foreach (var column in Columns)
            {
                column.IsSelected = newItems.Contains(column.Label);
            }

            RaisePropertyChanged(nameof(SelectedColumnNames));
        }

        private void HandleRenameFiles()
        {
            var selectedAccessors = SelectedColumnNames
                .Select(name => Columns.First(c => c.Label == name).TagAccessor)
                .ToList();
            _parent.DoRenameFiles(selectedAccessors);
        }
    }
}
