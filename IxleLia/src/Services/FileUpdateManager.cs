/*
 * Runs every change to a song file (tags, renames) and keeps the ones that failed because the
 * file was in use, when the caller allows a retry, so they can be run again later (the program
 * retries them when it shuts down). Listeners hear when an update begins, so a player can let go
 * of the file first, and when it is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace IxleLia.Services
{
    public class FileUpdateManager : IFileUpdateManager, IService
    {
        private readonly object _lock = new object();
        private readonly List<FileUpdateOperation> _pendingOperations = new List<FileUpdateOperation>();

        public event EventHandler<EventArgs> PendingOperationsChanged;
        public event EventHandler<FileUpdateEventArgs> FileUpdateBeginning;
        public event EventHandler<FileUpdateEventArgs> FileUpdateComplete;

        public IList<FileUpdateOperation> GetPendingOperationsSnapshot()
        {
            lock (_lock)
            {
                return _pendingOperations.ToList();
            }
        }

        public FileUpdateOperation DoFileUpdate(Action updateAction, string fileName, bool allowRetry)
        {
            var operation = new FileUpdateOperation(updateAction, fileName, allowRetry);
            Run(operation);

            if (operation.Status == FileUpdateStatus.Pending)
            {
                lock (_lock)
                {
                    _pendingOperations.Add(operation);
                }

                OnPendingOperationsChanged();
            }

            return operation;
        }

        /// <summary>
        /// Runs each pending operation once more, in the order they failed; returns how many are
        /// still pending afterwards.
        /// </summary>
        public int RetryPendingOperations()
        {
            var operations = GetPendingOperationsSnapshot();
            if (operations.Count == 0)
            {
                return 0;
            }

            foreach (var operation in operations)
            {
                Run(operation);

                if (operation.Status != FileUpdateStatus.Pending)
                {
                    lock (_lock)
                    {
                        _pendingOperations.Remove(operation);
                    }
                }
            }

            OnPendingOperationsChanged();

            lock (_lock)
            {
                return _pendingOperations.Count;
            }
        }

        private void Run(FileUpdateOperation operation)
        {
            FileUpdateBeginning?.Invoke(this, new FileUpdateEventArgs(operation.FileName, operation));

            try
            {
                operation.UpdateAction();
                operation.Status = FileUpdateStatus.Completed;
                operation.Error = null;
            }
            catch (IOException ex) when (operation.AllowRetry)
            {
                // The file is most likely held by another program (a DJ application, a player);
                // that can pass, so the update waits for a retry.
                operation.Status = FileUpdateStatus.Pending;
                operation.Error = ex;
            }
            catch (Exception ex)
            {
                // The caller gets the error in the operation and reports it.
                operation.Status = FileUpdateStatus.Error;
                operation.Error = ex;
            }

            FileUpdateComplete?.Invoke(this, new FileUpdateEventArgs(operation.FileName, operation));
        }

        private void OnPendingOperationsChanged()
        {
            PendingOperationsChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
