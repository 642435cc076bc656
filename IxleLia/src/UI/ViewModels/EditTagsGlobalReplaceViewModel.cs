using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using IxleLia.Framework;
using IxleLia.Framework.Conditions;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.UI;
using IxleLia.Infrastructure;

namespace IxleLia.UI.ViewModels
{
    public class EditTagsGlobalReplaceViewModel : ViewModel
    {
        private readonly EditTagsViewModel _parent;
        private string _searchString;
        private string _replacementString;
        private readonly Action _debouncedHighlightedTextUpdater;

        public ICommand SelectedColumnsChangedCommand => Commands.GetOrCreateCommand<List<object>>(OnSelectedColumnsChanged);

        private void OnSelectedColumnsChanged(List<object> oldItems)
        {
            // The selection is copied first because the collection is cleared and refilled below;
            // enumerating it during the refill would read the partly rebuilt list.
            var newItems = SelectedColumnNames.ToList();

            // Rebuilds the selection in column order, not click order, and sets each column's
            // IsSelected so HandleReplaceAll and the list agree. Names that match no column label
            // are dropped.
            SelectedColumnNames.Execute(items =>
            {
                items.Clear();
                foreach (var column in Columns)
                {
                    var match = newItems.FirstOrDefault(c => c == column.Label);
                    column.IsSelected = match != null;
                    if (column.IsSelected)
                    {
                        items.Add(match);
                    }
                }
            });
        }

        public EditTagsGlobalReplaceViewModel(EditTagsViewModel parent)
        {
            _parent = parent;
            Columns = parent.GetTagSelectorListItems();
            ColumnNames = new ObservableCollection<string>(Columns.Select(c => c.Label));
            SelectedColumnNames = new ExtendedObservableCollection<string>(Columns.Where(col => col.IsSelected).Select(c => c.Label));

            // Typing fires this on every keystroke; only the value standing 250 ms after the last
            // change reaches the parent, so highlighting does not rerun per character. It reads
            // _searchString when it fires, not when queued.
            _debouncedHighlightedTextUpdater = new Action(() => { _parent.HighlightedText = _searchString; }).Debounce(TimeSpan.FromMilliseconds(250));
        }

        public string SearchString
        {
            get => _searchString;
            set
            {
                _searchString = value;
                _debouncedHighlightedTextUpdater();
                RaisePropertyChanged(nameof(SearchString));
            }
        }

        public string ReplacementString
        {
            get => _replacementString;
            set
            {
                _replacementString = value;
                RaisePropertyChanged(nameof(ReplacementString));
            }
        }

        public IList<TagSelectorListItem> Columns { get; }

        public ObservableCollection<string> ColumnNames { get; }
        public ExtendedObservableCollection<string> SelectedColumnNames { get; }

        /// <summary>
        /// Replacing stays disabled while SearchString is null or empty, re-evaluated whenever a
        /// property change is raised.
        /// </summary>
        public ICommand ReplaceAllCommand => Commands.GetOrCreateCommand(HandleReplaceAll, EventDrivenDynamicCondition.CreateForPropertyChanged(this, () => !string.IsNullOrEmpty(SearchString)));

        protected override void OnViewVisible()
        {
            base.OnViewVisible();
            // Restores the highlight at once when shown, without waiting for the debounce.
            _parent.HighlightedText = _searchString;
        }

        protected override void OnViewInvisible()
        {
            base.OnViewInvisible();
            // Clears the highlight when hidden, though a debounced update already queued may still
            // set it afterwards.
            _parent.HighlightedText = "";
        }

        private void HandleReplaceAll()
        {
            var selectedColumns = Columns.Where(c => c.IsSelected).Select(c => c.TagAccessor).ToList();
            _parent.DoReplace(SearchString, ReplacementString, selectedColumns);
        }
    }
}
