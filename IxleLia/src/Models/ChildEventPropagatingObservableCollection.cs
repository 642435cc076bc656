using System;
using System.Collections.ObjectModel;
using IxleLia.Framework.UI;
using System.ComponentModel;


namespace IxleLia.Models
{
	/// <summary>
	/// Collection that subscribes to each item's PropertyChanged while the item is in it and raises
	/// ChildChanged for the collection.
	/// </summary>
	public abstract class ChildEventPropagatingObservableCollection<T>  : ObservableCollection<T> where T : NotifyingObject
	{
		public event EventHandler<ChildPropertyChangedEventArgs<T>> ChildChanged;

		protected virtual void OnChildChanged(ChildPropertyChangedEventArgs<T> e)
		{
			EventHandler<ChildPropertyChangedEventArgs<T>> childChanged = ChildChanged;
			if (childChanged != null)
			{
				childChanged(this, e);
			}
		}

		protected override void ClearItems()
		{
			// Clear does not call RemoveItem, so handlers must be detached here or cleared items
			// would keep raising ChildChanged.
			foreach (var item in Items)
			{
				DetachHandler(item);
			}
			base.ClearItems();
		}

		void DetachHandler(T segment)
		{
			segment.PropertyChanged -= HandleSegmentPropertyChanged;
		}

		protected override void RemoveItem(int index)
		{
			DetachHandler(this[index]);
			base.RemoveItem(index);
		}

		protected override void InsertItem(int index, T item)
		{
			// Subscribed before insertion; replacing an item through SetItem also updates
			// subscriptions.
			item.PropertyChanged += HandleSegmentPropertyChanged;
			base.InsertItem(index, item);
		}

		protected override void SetItem(int index, T item)
		{
			DetachHandler(this[index]);
			item.PropertyChanged += HandleSegmentPropertyChanged;
			base.SetItem(index, item);
		}

		void HandleSegmentPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OnChildChanged(new ChildPropertyChangedEventArgs<T>()
			{
				Child = (T)sender,
				Property = e.PropertyName
			});
		}
	}
}
