/*
 * One change to a file made through the file update manager: the action, the file, and how it
 * went. A pending operation keeps its action so that it can be run again later.
 */
using System;

namespace IxleLia.Services
{
    public class FileUpdateOperation
    {
        public FileUpdateOperation(Action updateAction, string fileName, bool allowRetry)
        {
            UpdateAction = updateAction;
            FileName = fileName;
            AllowRetry = allowRetry;
        }

        public Action UpdateAction { get; }

        public string FileName { get; }

        public bool AllowRetry { get; }

        public FileUpdateStatus Status { get; internal set; }

        /// <summary>
        /// The exception of the last failed attempt, or null.
        /// </summary>
        public Exception Error { get; internal set; }
    }
}
