/*
 * The "remove extra spaces" panel of the tag editor: the user picks the tag columns, and every
 * loaded track gets its leading, trailing and doubled spaces removed in those columns.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IxleLia.Framework.UI;

namespace IxleLia.UI.ViewModels
{
    public class EditTagsRemoveExtraSpacesViewModel : ViewModel
    {
        private readonly EditTagsViewModel _parent;

        public EditTagsRemoveExtraSpacesViewModel(EditTagsViewModel parent)
        {
            _parent = parent;
            Columns = parent.GetTagSelectorListItems();
            ColumnNames = new ObservableCollection<string>(Columns.Select(c => c.Label));
            SelectedColumnNames = new ExtendedObservableCollection<string>(Columns.Where(col => col.IsSelected).Select(c => c.Label));
        }

        public IList<TagSelectorListItem> Columns { get; }

        public ObservableCollection<string> ColumnNames { get; }

        public ExtendedObservableCollection<string> SelectedColumnNames { get; }

        public ICommand SelectedColumnsChangedCommand => Commands.GetOrCreateCommand<List<object>>(OnSelectedColumnsChanged);

        public ICommand RemoveExtraSpacesCommand => Commands.GetOrCreateCommand(HandleRemoveExtraSpaces);

        private void OnSelectedColumnsChanged(List<object> oldItems)
        {
            // As in the global replace panel: the selection is kept in column order and each
            // column's IsSelected follows it.
            var newItems = SelectedColumnNames.ToList();

            SelectedColumnNames.Execute(items =>
            {
                items.Clear();
                foreach (var column in Columns)
                {
                    column.IsSelected = newItems.Contains(column.Label);
                    if (column.IsSelected)
                    {
                        items.Add(column.Label);
                    }
                }
            });
        }

        private void HandleRemoveExtraSpaces()
        {
            _parent.DoRemoveExtraSpaces(Columns.Where(c => c.IsSelected).Select(c => c.TagAccessor).ToList());
        }
    }
}
