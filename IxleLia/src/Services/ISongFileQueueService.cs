using IxleLia.Domain;
using IxleLia.Framework.Collections;
using System;

namespace IxleLia.Services
{
	public interface ISongFileQueueService
	{
		BulkUpdateObservableCollection<QueuedFile> Files { get; }
		/// <summary>
		/// A bulk-update collection of queued files, plus an event for detected errors.
		/// </summary>
		event EventHandler<EventArgs> ErrorDetected;
	}
}
