using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using Autofac.Builder;
using IxleLia.Data;
using IxleLia.Domain;
using IxleLia.Framework;
using IxleLia.Services;
using IxleLia.UI;

namespace IxleLia.Tests.Library
{
    /// <summary>
    /// The program's container over a database in a data folder of its own (XDG_DATA_HOME under
    /// Mono), with the schedulers App would set: database writes one at a time, the UI thread
    /// stood for by the thread pool.
    /// </summary>
    public abstract class LibraryFixture : IDisposable
    {
        private readonly string _previousDataHome = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        protected LibraryFixture()
        {
            Root = Path.Combine(Path.GetTempPath(), "ixlelia-library-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Root);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(Root, "data"));

            Schedulers.DatabaseUpdate = new System.Threading.Tasks.Schedulers.LimitedConcurrencyLevelTaskScheduler(1);
            Schedulers.UIThread = TaskScheduler.Default;

            Container = new LanraVanContainerBuilder().BuildContainer(ContainerBuildOptions.IgnoreStartableComponents);
            CollectionManager = Container.Resolve<ICollectionManager>();
            Messenger = Container.Resolve<Messenger>();
            Container.Resolve<CollectionChangedMessagePublisher>().Start();
        }

        protected string Root { get; }

        protected IContainer Container { get; }

        protected ICollectionManager CollectionManager { get; }

        protected Messenger Messenger { get; }

        protected Guid LibraryRootId => CollectionManager.GetLibraryRootCollectionId(LibraryTypes.IxleLia);

        /// <summary>
        /// Writes a file whose content is not audio; the library goes by the path only.
        /// </summary>
        protected string CreateFile(params string[] relativePath)
        {
            var path = Path.Combine(new[] { Root }.Concat(relativePath).ToArray());
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, "not audio");
            return path;
        }

        /// <summary>
        /// Saves the files as the analysis queue does once a file is done.
        /// </summary>
        protected IList<QueuedFile> SaveSongs(IEnumerable<string> paths, Guid? collectionId = null)
        {
            var provider = new FileAnalysisTaskProvider(null, null, CollectionManager, null, null);
            var files = paths.Select(p => new QueuedFile(p)
            {
                Library = LibraryTypes.IxleLia,
                InitialCollectionIds = collectionId.HasValue ? new List<Guid> { collectionId.Value } : new List<Guid>()
            }).ToList();
            foreach (var file in files)
            {
                Assert(provider.SaveSong(file, null, true).Wait(TimeSpan.FromSeconds(20)));
            }

            return files;
        }

        /// <summary>
        /// Database writes run one at a time in order, so a write queued now runs after the earlier
        /// ones.
        /// </summary>
        protected static void WaitForDatabaseWrites()
        {
            Assert(Task.Factory.StartNew(() => { }, CancellationToken.None, TaskCreationOptions.None, Schedulers.DatabaseUpdate).Wait(TimeSpan.FromSeconds(20)));
        }

        protected IList<string> FilesInCollection(Guid collectionId)
        {
            return CollectionManager.GetSongsInCollection(collectionId, null).Select(s => s.File).OrderBy(f => f).ToList();
        }

        protected static T Next<T>(IObservable<T> messages, Action action)
        {
            using (var received = new ManualResetEventSlim())
            {
                var message = default(T);
                using (messages.Subscribe(m => { message = m; received.Set(); }))
                {
                    action();
                    Assert(received.Wait(TimeSpan.FromSeconds(20)));
                }

                return message;
            }
        }

        private static void Assert(bool condition)
        {
            Xunit.Assert.True(condition, "timed out");
        }

        public void Dispose()
        {
            WaitForDatabaseWrites();
            Container.Dispose();
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", _previousDataHome);
            try { Directory.Delete(Root, true); } catch (IOException) { }
        }
    }
}
