/*
 * Stores CamelotKey values in a single string column. A key is written through ToString and read
 * back through CamelotKey.FromCamelot, with null written as a database null. The type is marked
 * immutable, so copy, replace, assemble and disassemble all hand back the same instance. Equality
 * relies on CamelotKey.Equals, and two nulls count as equal.
 */
using System;
using System.Data;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;

namespace IxleLia.Data.UserTypes
{
	[Serializable]
	public class CamelotKeyUserType : IUserType
	{
		/// <summary>
		/// Two nulls are equal. A null compared with a value is unequal either way, because a null
		/// x returns y == null.
		/// </summary>
		public bool Equals(object x, object y)
		{
			if (x == null)
			{
				return y == null;
			}
			
			return x.Equals(y);
		}

		/// <summary>
		/// x must be non-null here; a null would throw.
		/// </summary>
		public int GetHashCode(object x)
		{
			return x.GetHashCode();
		}

		public object NullSafeGet(IDataReader rs, string[] names, object owner)
		{
			// Reads only the first column as a string, which may be null, and passes it to
			// FromCamelot.
			return CamelotKey.FromCamelot((string)global::NHibernate.NHibernateUtil.String.NullSafeGet(rs, names[0]));
		}

		public void NullSafeSet(IDbCommand cmd, object value, int index)
		{
			if (value == null)
			{
				global::NHibernate.NHibernateUtil.String.NullSafeSet(cmd, null, index);
			}
			else
			{
				// The key is written in its string form, which NullSafeGet parses back.
				value = value.ToString();
				global::NHibernate.NHibernateUtil.String.NullSafeSet(cmd, value, index);
			}
		}

		/// <summary>
		/// No copy is needed because IsMutable is false, so NHibernate never sees the instance
		/// change.
		/// </summary>
		public object DeepCopy(object value)
		{
			return value;
		}

		public object Replace(object original, object target, object owner)
		{
			return original;
		}

		public object Assemble(object cached, object owner)
		{
			return cached;
		}

		public object Disassemble(object value)
		{
			return value;
		}

		/// <summary>
		/// The key occupies one string column, which matches the Length(4) text columns in the
		/// mappings.
		/// </summary>
		public SqlType[] SqlTypes
		{
			get
			{
				return new[] { new SqlType(DbType.String) };
			}
		}

		public Type ReturnedType
		{
			get
			{
				return typeof(CamelotKey);
			}
		}

		public bool IsMutable
		{
			get
			{
				return false;
			}
		}
	}
}
