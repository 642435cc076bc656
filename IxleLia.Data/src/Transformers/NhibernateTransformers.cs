/*
 * Turns NHibernate query result rows into ExpandoObjects keyed by column alias. The shared
 * transformer is exposed as a static field. DynamicList applies it to a query and returns the rows
 * as a list of objects that can be read dynamically.
 */
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Transform;

namespace IxleLia.Data.Transformers
{
	public static class NhibernateTransformers
	{
		/// <summary>
		/// The transformer keeps no state, so a single instance is shared by every query.
		/// </summary>
		public static readonly IResultTransformer ExpandoObject = new ExpandoObjectResultSetTransformer();

		private class ExpandoObjectResultSetTransformer : IResultTransformer
		{
			/// <summary>
			/// Each row was already converted in TransformTuple, so the list is returned as it is.
			/// </summary>
			public IList TransformList(IList collection)
			{
				return collection;
			}

			/// <summary>
			/// Walks the values and aliases by position. For tuple ["Bob", 3] with aliases ["Name",
			/// null], the result is an object with only Name = "Bob". If an alias repeats, the
			/// later value overwrites the earlier one.
			/// </summary>
			public object TransformTuple(object[] tuple, string[] aliases)
			{
				var ex = new ExpandoObject();
				var item = (IDictionary<string, object>)ex;
				
				for (var i = 0; i < tuple.Length; i++)
				{
					var key = aliases[i];
					
					if (key == null)
					{
						continue;
					}

					item[key] = tuple[i];
				}

				return ex;
			}
		}
	}
	
	public static class NhibernateExtensions
	{
		/// <summary>
		/// Replaces any result transformer already set on the query before listing the rows.
		/// </summary>
		public static IList<object> DynamicList(this global::NHibernate.IQuery query)
		{
			return query.SetResultTransformer(NhibernateTransformers.ExpandoObject).List<object>();
		}
	}
}
