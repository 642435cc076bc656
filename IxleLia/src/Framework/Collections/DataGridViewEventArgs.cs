/*
 * Describes the part of a data grid that is in view: the first visible row, the number of
 * visible rows, and all items in their current sort order.
 */
using System;
using System.Collections.Generic;

namespace IxleLia.Framework.Collections
{
    public class DataGridViewEventArgs<T> : EventArgs
    {
        public DataGridViewEventArgs(int position, int size, IEnumerable<T> sortedItems)
        {
            Position = position;
            Size = size;
            SortedItems = sortedItems;
        }

        public int Position { get; }

        public int Size { get; }

        public IEnumerable<T> SortedItems { get; }
    }
}
