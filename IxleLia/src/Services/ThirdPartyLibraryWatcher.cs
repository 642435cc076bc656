using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using IxleLia.Framework;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using System.Reactive;
using Autofac;
using System.Windows.Threading;

namespace IxleLia.Services
{
	class SongDbSyncRepresentation
	{
		public Guid SongId { get; set; }
		public string FilePath { get; set; }
    }
	public class ThirdPartyLibraryWatcher : IStartable
	{
        private readonly IEnumerable<ThirdPartyLibrarySynchronizer> _synchronizers;
        List<IObservable<object>> _fileSystemWatchers = new List<IObservable<object>>();
        SemaphoreSlim _watcherSemaphore;

        public ThirdPartyLibraryWatcher(IEnumerable<ThirdPartyLibrarySynchronizer> synchronizers)
        {
            _synchronizers = synchronizers;
            _watcherSemaphore = new SemaphoreSlim(1);
        }

		/// <summary>
		/// Start runs after the settings migration, before the schedulers and the database are
		/// ready, so the first sync waits until the UI thread is idle, i.e. start-up is done.
		/// </summary>
		public void Start()
        {
            Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, new Action(() => Task.Run(ImportThirdPartyCollections)));
        }

        async Task ImportThirdPartyCollections()
        {
            foreach (var service in _synchronizers)
            {
                // Each library is synchronized once before its paths are watched, so later changes
                // trigger only resyncs.
                await service.Synchronize();
                foreach (var path in service.WatchPaths)
                {
                    WatchPath(path, async () =>
                    {
                        // The semaphore lets only one triggered resync run at a time across all
                        // watched paths, so overlapping file events queue instead of syncing
                        // concurrently.
                        await _watcherSemaphore.WaitAsync();
                        try
                        {
                            await service.Synchronize();
                        }
                        catch (Exception ex)
                        {
                            Tracing.TraceHandledError(ex);
                        }
                        finally
                        {
                            _watcherSemaphore.Release();
                        }
                    });
                }
            }
        }

        void WatchPath(string path, Action actionToPerform)
        {
            // A path that is neither a file nor a directory is skipped silently and never watched.
            if (!Directory.Exists(path) && !File.Exists(path))
            {
                return;
            }

            // A path that is an existing directory is watched whole; a file path is watched
            // through its parent directory.
            var directoryPath = Directory.Exists(path) ? path : Path.GetDirectoryName(path);
            // A file is matched by its own name as filter; a directory matches every file with
            // "*.*".
            var fileFilter = File.Exists(path) ? Path.GetFileName(path) : "*.*";

            var fswWatcher = CreateFSObserverable(directoryPath, fileFilter, TimeSpan.FromSeconds(5));
            fswWatcher.Subscribe(o =>
            {
                actionToPerform();
            });

            // Just allow it to live, no need to dispose
            _fileSystemWatchers.Add(fswWatcher);
        }

        IObservable<Object> CreateFSObserverable(string path, string filter, TimeSpan throttle)
        {
            return Observable.Create<Object>(obs =>
            {
                var watcher = new FileSystemWatcher(path, filter)
                {
                    EnableRaisingEvents = true,
                    NotifyFilter = NotifyFilters.LastAccess
                                    | NotifyFilters.LastWrite
                                    | NotifyFilters.FileName
                                    | NotifyFilters.CreationTime,
                };

                var sources = new[]
                {
                Observable.FromEventPattern<FileSystemEventArgs>(watcher, "Created").Select(ev => new Object()),
                Observable.FromEventPattern<FileSystemEventArgs>(watcher, "Changed").Select(ev => new Object()),
                Observable.FromEventPattern<RenamedEventArgs>(watcher, "Renamed").Select(ev => new Object()),
                Observable.FromEventPattern<FileSystemEventArgs>(watcher, "Deleted").Select(ev => new Object())
                };

                // Throttle emits only after the given quiet time, so a burst of writes from the DJ
                // program leads to one resynchronization five seconds after the last event.
                return Observable.Merge(sources)
                                    .Throttle(throttle)
                                    .Finally(() => watcher.Dispose())
                                    .Subscribe(obs);
            });
        }
    }
}
