using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxleLia.Data;

namespace IxleLia.Services
{
    /// <summary>
    /// Exports songs to the DJ programs chosen in the settings (cue points and key into Serato's
    /// tags, Traktor's collection and rekordbox's XML) by retagging them from their analysis
    /// results, without analysing the audio again.
    /// </summary>
    public class ExportService : IExportService, IService
    {
        private readonly IAnalysisQueueService _analysisQueueService;
        private readonly ICollectionManager _collectionManager;

        public ExportService(IAnalysisQueueService analysisQueueService, ICollectionManager collectionManager)
        {
            _analysisQueueService = analysisQueueService;
            _collectionManager = collectionManager;
        }

        public Task ExportSongs(IEnumerable<Song> songs)
        {
            var songIds = songs.Where(s => s != null).Select(s => s.ID).ToList();
            return Task.Run(() => _analysisQueueService.ReanalyseSongs(songIds, false));
        }

        public Task ExportCollection(Guid collectionId, string collectionName)
        {
            Tracing.TraceInformation("Exporting collection " + collectionName);
            return Task.Run(() => ExportSongs(_collectionManager.GetSongsInCollection(collectionId, null)));
        }

        public Task ExportLibrary()
        {
            return Task.Run(() => ExportSongs(_collectionManager.GetSongsInLibrary(LibraryTypes.IxleLia)));
        }
    }
}
