/*
 * The steps the analysis queue runs for one file: read its tags, work out its structure from
 * the analysis results, write key, tempo, energy and cue points back into the file (renaming it
 * when the user asks for that), and save the song into the library and the collections it was
 * added to.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using IxleLia.Audio;
using IxleLia.Audio.Tagging;
using IxleLia.Domain;

namespace IxleLia.Services
{
    internal class FileAnalysisTaskProvider : IFileAnalysisTaskProvider, IService
    {
        private readonly IAudioFileTagManager _tagManager;
        private readonly IStructureAnalysisService _structureAnalysisService;
        private readonly ICollectionManager _collectionManager;
        private readonly ISettingsProvider _settingsProvider;
        private readonly ISupportedFilesService _supportedFilesService;

        public FileAnalysisTaskProvider(IAudioFileTagManager tagManager, IStructureAnalysisService structureAnalysisService,
            ICollectionManager collectionManager, ISettingsProvider settingsProvider, ISupportedFilesService supportedFilesService)
        {
            _tagManager = tagManager;
            _structureAnalysisService = structureAnalysisService;
            _collectionManager = collectionManager;
            _settingsProvider = settingsProvider;
            _supportedFilesService = supportedFilesService;
        }

        public Task<AudioFileTags> ReadFileTags(QueuedFile file)
        {
            return Task.Run(() => _tagManager.ReadTags(file.FullPath));
        }

        public Task<StructureAnalysisResult> GetSongStructure(QueuedFile file)
        {
            return _structureAnalysisService.DetermineStructure(
                new StructureAnalysisParams { AudioAnalysis = file.AudioAnalysis, FileName = file.FullPath },
                file.SongAnalysisResult);
        }

        /// <summary>
        /// Inserts or updates the song and puts it into the file's library; a song that was
        /// already there also joins the collections the file was added to.
        /// </summary>
        public async Task SaveSong(QueuedFile file, SongStructure structure, bool updateAnalyzedTime)
        {
            await _collectionManager.InsertSong(file, structure, true, updateAnalyzedTime);

            if (file.Song != null)
            {
                _collectionManager.EnsureSongInCollections(file);
            }
        }

        public Task AddSongToCollection(QueuedFile file, Guid collectionId)
        {
            return _collectionManager.AddToCollectionAsync(file, collectionId);
        }

        public void RewriteTags(QueuedFile file, bool writeCuePoints, SongStructure songStructure)
        {
            var keyAndTempo = new KeyAndTempoInfo
            {
                InitialKey = file.InitialKey,
                SecondKey = file.SecondKey,
                Tempo = file.Tempo,
                Energy = file.OverallEnergy
            };

            _tagManager.AlterTagsToIncludeKeyTempoAndCuePoints(file, keyAndTempo, writeCuePoints, _settingsProvider.OverrideDetectedCuePoints, songStructure);
            // A tag-only job (an export) has no new structure: the song's stored one gives the cue points.
            if (writeCuePoints && songStructure == null)
            {
                _tagManager.UpdateCuePoints(file.Song, _settingsProvider.OverrideDetectedCuePoints, false);
            }

            if (file.Tags != null && _supportedFilesService.IsTagEditingSupported(file.FullPath))
            {
                _tagManager.WriteTags(file.FullPath, file.Tags, keyAndTempo);
            }

            // The new name follows the user's naming settings; it is the same name when renaming
            // is off.
            var newFileName = _tagManager.GenerateNewFileName(file.FullPath, keyAndTempo);
            if (!string.Equals(newFileName, file.FullPath, StringComparison.OrdinalIgnoreCase))
            {
                _tagManager.RenameFile(file.FullPath, newFileName);
                file.NotifyRename(newFileName);
            }
        }

        public void RemoveCuePoints(QueuedFile file)
        {
            _tagManager.RemoveCuePoints(file);
        }

        /// <summary>
        /// Records the file's last write time, as left by the tag writing, as the song's analysis
        /// time, so the song does not count as changed on disk since it was analysed.
        /// </summary>
        public Task UpdateFile(QueuedFile file, object @lock)
        {
            var song = file.Song;
            if (song == null)
            {
                return Task.FromResult(0);
            }

            DateTime lastWriteTimeUtc;
            lock (@lock)
            {
                lastWriteTimeUtc = File.GetLastWriteTimeUtc(file.FullPath);
                song.LastAnalyzedUtc = lastWriteTimeUtc;
            }

            return _collectionManager.UpdateSongAsync(song.ID, s =>
            {
                if (s != null)
                {
                    s.LastAnalyzedUtc = lastWriteTimeUtc;
                }
            });
        }

        public void EnsureSongCollections(QueuedFile file)
        {
            _collectionManager.EnsureSongInCollections(file);
        }
    }
}
