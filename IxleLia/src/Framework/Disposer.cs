/*
 * Collects objects that must be released together, such as the COM objects of a filter graph and
 * the disposables around them. Dispose releases them in reverse order of adding: IDisposable
 * objects are disposed, COM objects have their runtime-callable wrapper released.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace IxleLia.Framework
{
    public class Disposer : IDisposable
    {
        private readonly Stack<object> _items = new Stack<object>();

        /// <summary>
        /// Returns the item, so that it can be added where it is created.
        /// </summary>
        public T Add<T>(T item)
        {
            if (item != null)
            {
                _items.Push(item);
            }
            return item;
        }

        public void Dispose()
        {
            while (_items.Count > 0)
            {
                var item = _items.Pop();
                if (item is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                else if (Marshal.IsComObject(item))
                {
                    Marshal.ReleaseComObject(item);
                }
            }
        }
    }
}
