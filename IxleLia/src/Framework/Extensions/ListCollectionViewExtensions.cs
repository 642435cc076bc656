/*
 * Finds the view position of the first item, cast to T, that is not null and matches the
 * predicate, or returns -1 if there is none.
 */
using System.Windows.Data;

namespace IxleLia.Framework.Extensions
{
    public static class ListCollectionViewExtensions
    {
		public static int IndexOf<T>(this ListCollectionView list, System.Func<T, bool> predicate)
		{
			for (var i = 0; i < list.Count; ++i)
			{
				var entry = list.GetItemAt(i);
				if (entry is T && predicate((T)entry))
				{
					return i;
				}
			}

			return -1;
		}
	}
}
