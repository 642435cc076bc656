/*
 * A position in a list, moved forward or back one item at a time; at the first or last item it
 * stays where it is. Current can be set to any value: one that is not in the list is kept as
 * Current, and moving forward from it goes to the first item.
 */
using System.Collections.Generic;

namespace IxleLia.UI.ViewModels
{
    public class ListCursor<T>
    {
        private readonly IList<T> _list;
        private int _index = -1;
        private T _current;

        public ListCursor(IList<T> list)
        {
            _list = list;
        }

        public T Current
        {
            get { return _current; }
            set
            {
                _current = value;
                _index = _list.IndexOf(value);
            }
        }

        public bool MoveNext()
        {
            if (_index + 1 >= _list.Count)
            {
                return false;
            }
            _index++;
            _current = _list[_index];
            return true;
        }

        public bool MovePrevious()
        {
            if (_index <= 0)
            {
                return false;
            }
            _index--;
            _current = _list[_index];
            return true;
        }
    }
}
