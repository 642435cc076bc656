/*
 * Names the file that a file update is about to change or has changed.
 */
using System;

namespace IxleLia.Services
{
    public class FileUpdateEventArgs : EventArgs
    {
        public FileUpdateEventArgs(string file, FileUpdateOperation operation)
        {
            File = file;
            Operation = operation;
        }

        public string File { get; }

        public FileUpdateOperation Operation { get; }
    }
}
