using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.Extensions;
using IxleLia.Messages;
using IxleLia.Query;
using IxleLia.UI;
using NHibernate;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace IxleLia.Services
{
    /// <summary>
    /// Deletes songs by id in chunks on the database-update scheduler, publishing a message and
    /// reporting progress after each committed chunk.
    /// </summary>
    class SongManager : ISongManager, IService
    {
        private readonly Lazy<ISessionFactory> _sessionFactory;
        private readonly Messenger _messenger;

        private ISessionFactory SessionFactory => _sessionFactory.Value;

        public SongManager(Lazy<ISessionFactory> sessionFactory, Messenger messenger)
        {
            _sessionFactory = sessionFactory;
            _messenger = messenger;
        }

        public Task Delete(IEnumerable<Guid> songIds, Action<int> onChunkDeleted = null)
        {
            // Chunks of 1000 bound the size of each transaction; a failure in one chunk leaves
            // earlier committed chunks deleted.
            return songIds.ProcessInChunksAsync(1000, Schedulers.DatabaseUpdate, chunk =>
            {
                // A stale-state conflict reruns the whole chunk in a fresh session, so the delete
                // must be repeatable.
                RetryOnStaleState(() =>
                {
                    // Holding the query mutex keeps background queries from touching songs while
                    // they are deleted.
                    lock (BackgroundQueryManager.QueryMutex)
                    {
                        // Once shutdown starts, remaining chunks skip their work, and no message
                        // or progress callback fires for them.
                        if (BackgroundQueryManager.ShuttingDown)
                        {
                            return;
                        }

                        using (var session = SessionFactory.OpenSession())
                        using (var transaction = session.BeginTransaction())
                        {
                            var songs = new List<Song>();
                            foreach (var songId in chunk)
                            {
                                var loadedSong = session.Load<Song>(songId);
                                try
                                {
                                    if (loadedSong != null)
                                    {
                                        session.Delete(loadedSong);
                                    }
                                }
                                catch (Exception)
                                {
                                    // ignored
                                }
                                songs.Add(loadedSong);
                            }

                            // The message and progress report follow the commit, so listeners only
                            // see deletions already stored.
                            transaction.Commit();
                            _messenger.Publish(new SongsDeletedMessage());
                            // Reports the chunk size, not the number of rows actually deleted.
                            onChunkDeleted?.Invoke(chunk.Count());
                        }
                    }
                });
            });
        }

        /// <summary>
        /// Runs the action at most three times, stopping at the first success; after the third
        /// stale-state failure the exception is swallowed.
        /// </summary>
        private void RetryOnStaleState(Action action)
        {
            for (var retryNumber = 3; retryNumber > 0; retryNumber--)
            {
                try
                {
                    action();
                }
                catch (StaleStateException)
                {
                    continue;
                }

                break;
            }
        }
    }
}
