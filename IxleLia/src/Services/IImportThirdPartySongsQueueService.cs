using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxleLia.Domain;
using IxleLia.Framework.Collections;

namespace IxleLia.Services
{
	public interface IImportThirdPartySongsQueueService : ISongFileQueueService
	{
		/// <summary>
		/// The callback receives progress in chunks as files are processed.
		/// </summary>
		Task<IEnumerable<QueuedFile>> AddFiles(IEnumerable<string> filePaths, Action<int> OnChunkAmountProcessed);
	}
}
