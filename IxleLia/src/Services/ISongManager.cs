using NHibernate;
using IxleLia.Data;
using IxleLia.Domain;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxleLia.Services
{
	public interface ISongManager
	{
		/// <summary>
		/// onChunkDeleted is optional; when given, it receives an int for each chunk deleted.
		/// </summary>
		Task Delete(IEnumerable<Guid> songIds, Action<int> onChunkDeleted = null);
	}
}
