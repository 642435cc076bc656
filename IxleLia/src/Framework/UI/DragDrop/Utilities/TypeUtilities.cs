/*
 * Type helpers for dragged items: the most derived class that all items share, and a List<T> of
 * that type holding the items.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace IxleLia.Framework.UI.DragDrop.Utilities
{
    public static class TypeUtilities
    {
        public static IEnumerable CreateDynamicallyTypedList(IEnumerable source)
        {
            var items = source.Cast<object>().ToList();
            var type = GetCommonBaseClass(items);
            var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
            foreach (var item in items)
            {
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Null items are skipped; with no items the result is object.
        /// </summary>
        public static Type GetCommonBaseClass(IEnumerable items)
        {
            Type common = null;
            foreach (var item in items)
            {
                if (item == null)
                {
                    continue;
                }

                var type = item.GetType();
                if (common == null)
                {
                    common = type;
                    continue;
                }

                while (!common.IsAssignableFrom(type))
                {
                    common = common.BaseType;
                }
            }
            return common ?? typeof(object);
        }
    }
}
