/*
 * Backs a group of mutually exclusive options (radio buttons bound through the indexer): setting
 * an option to true selects it; setting the selected option to false clears the selection, while
 * unchecking any other option changes nothing.
 */
using System.Collections.Generic;

namespace IxleLia.Framework.UI
{
    public class ExclusiveOptionHelper<T> : NotifyingObject
    {
        private bool _hasSelection;

        public T SelectedOption { get; private set; }

        public bool this[T option]
        {
            get { return _hasSelection && EqualityComparer<T>.Default.Equals(SelectedOption, option); }
            set
            {
                if (value)
                {
                    SelectedOption = option;
                    _hasSelection = true;
                }
                else if (this[option])
                {
                    SelectedOption = default(T);
                    _hasSelection = false;
                }
                else
                {
                    return;
                }

                RaisePropertyChanged(nameof(SelectedOption));
                RaisePropertyChanged("Item[]");
            }
        }
    }
}
