/*
 * Adds chosen files or a whole folder, with an optional collection Guid.
 */
using System;
using System.Collections.Generic;

namespace IxleLia.Services
{
    public interface IAddFilesService
    {
        void AddFiles(IEnumerable<string> files, Guid? collectionId);
        void AddFolder(string path, Guid? collectionId);
    }
}
