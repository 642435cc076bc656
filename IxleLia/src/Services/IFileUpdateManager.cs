using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using IxleLia.Framework.Extensions;

namespace IxleLia.Services
{
    /// <summary>
    /// The File Update Manager identifies when file updates fail and keeps track of them.
    /// It can be asked to retry these when notified that a scenario exists whereby a 
    /// retry has a chance of succeeding e.g when Traktor becomes free.
    /// </summary>
	public interface IFileUpdateManager
    {
        /// <summary>
        /// Returns a snapshot, so the list does not follow later changes; listen to
        /// PendingOperationsChanged for those.
        /// </summary>
        IList<FileUpdateOperation> GetPendingOperationsSnapshot();
        /// <summary>
        /// Returns an int count from the retry pass.
        /// </summary>
        int RetryPendingOperations();
        event EventHandler<EventArgs> PendingOperationsChanged;
        event EventHandler<FileUpdateEventArgs> FileUpdateBeginning;
        event EventHandler<FileUpdateEventArgs> FileUpdateComplete;
        /// <summary>
        /// Does the file update, passing it through this manager to track it and check for issues
        /// </summary>
        /// <param name="updateAction">The update action.</param>
        /// <param name="fileName">Name of the file.</param>
        FileUpdateOperation DoFileUpdate(Action updateAction, string fileName, bool allowRetry);
    }
}
