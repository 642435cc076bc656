/*
 * Gives view model code a typed, enumerable handle on a selection that lives in a view. The view
 * registers delegates through IItemSelectionTarget, and every public member forwards to one of
 * them. Until a provider is registered, Count is zero, enumeration yields nothing and the mutators
 * return without effect. The view calls NotifySelectionChanged after its selection changes, which
 * raises SelectionChanged for listeners.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using IxleLia.Framework;

namespace IxleLia.Framework.UI
{
    public class ItemSelection<T> : IItemSelectionTarget, IEnumerable<T>
    {
        public event EventHandler<EventArgs> SelectionChanged;
        Func<IEnumerable> _selectionProvider;
        Func<int> _countProvider;
        Action<IEnumerable> _addToSelection;
        Action<IEnumerable> _removeFromSelection;
        Action _clearSelection;

        void IItemSelectionTarget.RegisterSelectionProvider(Func<IEnumerable> selectionProvider, Func<int> countProvider, Action clearSelection, Action<IEnumerable> addToSelection, Action<IEnumerable> removeFromSelection)
        {
            // Only one provider may be registered at a time; registering again before
            // UnregisterSelectionProvider throws.
            if (_selectionProvider != null)
            {
                throw new InvalidOperationException("A selection provider is already registered");
            }

            // The read, count and add delegates are required, while clear and remove may be null,
            // which makes Clear and RemoveRange no-ops.
            if (selectionProvider == null)
            {
                throw new ArgumentNullException("selectionProvider");
            }

            if (countProvider == null)
            {
                throw new ArgumentNullException("countProvider");
            }

            if (addToSelection == null)
            {
                throw new ArgumentNullException("setSelection");
            }

            this._selectionProvider = selectionProvider;
            this._countProvider = countProvider;
            this._addToSelection = addToSelection;
            this._clearSelection = clearSelection;
            this._removeFromSelection = removeFromSelection;
        }

        /// <summary>
        /// Dropping the read delegate lets a new provider register later; with the other delegates
        /// gone, Count returns zero and AddRange, Clear and RemoveRange do nothing.
        /// </summary>
        void IItemSelectionTarget.UnregisterSelectionProvider()
        {
            this._selectionProvider = null;
            this._countProvider = null;
            this._addToSelection = null;
            this._clearSelection = null;
            this._removeFromSelection = null;
        }

        public int Count
        {
            get
            {
                if (this._countProvider == null)
                {
                    return 0;
                }

                return this._countProvider();
            }
        }

        public void Clear()
        {
            if (this._clearSelection == null)
            {
                return;
            }
            this._clearSelection();
        }

        /// <summary>
        /// Wraps the item in a one-element array so it takes the same path as AddRange.
        /// </summary>
        public void Add(T item)
        {
            this.AddRange(new[] { item });
        }

        public void AddRange(IEnumerable<T> items)
        {
            if (this._addToSelection == null)
            {
                return;
            }

            this._addToSelection(items);
        }

        public void RemoveRange(IEnumerable<T> items)
        {
            if (_removeFromSelection == null)
            {
                return;
            }

            this._removeFromSelection(items);
        }

        void IItemSelectionTarget.NotifySelectionChanged()
        {
            this.OnSelectionChanged(EventArgs.Empty);
        }

        protected void OnSelectionChanged(EventArgs e)
        {
            // Copying the delegate first means a handler removed concurrently cannot make it null
            // between the check and the call.
            var eh = SelectionChanged;
            if (null != eh)
            {
                eh(this, e);
            }
        }

        public IEnumerator<T> GetEnumerator()
        {
            if (this._selectionProvider != null)
            {
                // The provider is called afresh on each enumeration, so results track the view's
                // current selection; items that are not of type T throw InvalidCastException
                // during iteration.
                return this._selectionProvider().Cast<T>().GetEnumerator();
            }
            return Enumerable.Empty<T>().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
