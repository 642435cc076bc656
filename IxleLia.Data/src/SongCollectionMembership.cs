/*
 * Join entity linking one song to one collection. Its members are virtual so NHibernate can proxy
 * them, and the id is set only through the protected setter.
 */
using System;

namespace IxleLia.Data
{
	public class SongCollectionMembership
	{
		public virtual Guid ID { get; protected set; }
		public virtual Song Song { get; set; }
		public virtual Collection Collection { get; set; }
	}
}
