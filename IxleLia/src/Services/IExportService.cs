using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxleLia.Data;

namespace IxleLia.Services
{
    /// <summary>
    /// Exports a set of songs, a single collection or the whole library; every member is
    /// asynchronous.
    /// </summary>
    public interface IExportService
    {
        Task ExportSongs(IEnumerable<Song> songs);
        Task ExportCollection(Guid collectionId, string collectionName);
        Task ExportLibrary();
    }
}
