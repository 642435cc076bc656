/*
 * Keeps the list of library songs whose files were not found, and resolves them: by deleting
 * the songs, by pointing a song at a file the user picked, or by looking for the files by name
 * in a folder the user picked (and its subfolders). A resolved entry leaves the list, and the
 * message it carries (e.g. re-analyse the song) is published once its file is found. The list
 * is bound to the UI, so it is changed on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Framework.Collections;
using IxleLia.Framework.Extensions;
using IxleLia.Framework.ProgressReporting;
using IxleLia.Messages;
using IxleLia.UI;

namespace IxleLia.Services
{
    internal class MissingFilesService : IMissingFilesService, IService
    {
        private readonly ICollectionManager _collectionManager;
        private readonly ISongManager _songManager;
        private readonly Messenger _messenger;

        public MissingFilesService(ICollectionManager collectionManager, ISongManager songManager, Messenger messenger)
        {
            _collectionManager = collectionManager;
            _songManager = songManager;
            _messenger = messenger;
        }

        public BulkUpdateObservableCollection<MissingFile> MissingFiles { get; } = new BulkUpdateObservableCollection<MissingFile>();

        public void LogMissingFiles(IList<MissingFile> missingFiles)
        {
            var known = new HashSet<MissingFile>(MissingFiles);
            var newFiles = missingFiles.EmptyIfNull().Where(known.Add).ToList();
            if (newFiles.Count > 0)
            {
                MissingFiles.AddRange(newFiles);
            }
        }

        public void ResolveByDeleting(IEnumerable<MissingFile> selectedItems)
        {
            var files = selectedItems.ToList();
            var songIds = files.Where(f => f.SongId != Guid.Empty).Select(f => f.SongId).Distinct().ToList();

            RemoveResolved(files);
            _songManager.Delete(songIds)
                .ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        Tracing.TraceHandledError("Could not delete the songs of missing files", t.Exception);
                    }

                    _messenger.Publish(new LibraryChangedMessage());
                }, TaskScheduler.Default);
        }

        public void ResolveBySpecifyingFile(MissingFile file, string newPath)
        {
            if (PointSongAtFile(file, newPath))
            {
                RemoveResolved(new[] { file });
            }
        }

        /// <summary>
        /// Returns how many of the files were found. Each file is looked for by its name; when the
        /// folder holds that name more than once, the first one the folder search finds is taken.
        /// </summary>
        public Task<int> ResolveBySpecifyingNewFolder(IEnumerable<MissingFile> files, string newFolder)
        {
            var missingFiles = files.ToList();
            var uiScheduler = Schedulers.UIThread ?? TaskScheduler.Default;

            return Task.Run(() =>
            {
                var filesByName = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var found in FolderSearch.RecursiveScan(newFolder))
                {
                    var name = Path.GetFileName(found.Path);
                    if (!filesByName.ContainsKey(name))
                    {
                        filesByName.Add(name, found.Path);
                    }
                }

                var resolved = new List<MissingFile>();
                foreach (var file in missingFiles)
                {
                    if (filesByName.TryGetValue(Path.GetFileName(file.FileName) ?? string.Empty, out var newPath) && PointSongAtFile(file, newPath))
                    {
                        resolved.Add(file);
                    }
                }

                return resolved;
            }).ContinueWith(t =>
            {
                RemoveResolved(t.Result);
                return t.Result.Count;
            }, CancellationToken.None, TaskContinuationOptions.None, uiScheduler);
        }

        private bool PointSongAtFile(MissingFile file, string newPath)
        {
            if (!File.Exists(newPath) || file.SongId == Guid.Empty)
            {
                return false;
            }

            if (!_collectionManager.UpdateSong(file.SongId, song => song.File = newPath))
            {
                return false;
            }

            if (file.MessageToPublishWhenFound != null)
            {
                _messenger.Publish(file.MessageToPublishWhenFound);
            }

            return true;
        }

        private void RemoveResolved(IEnumerable<MissingFile> files)
        {
            foreach (var file in files)
            {
                MissingFiles.Remove(file);
            }
        }
    }
}
