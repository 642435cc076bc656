/*
 * Queues artwork requests for queued files and fills them from the Song table in batches on a
 * worker thread. LoadArtwork(file) appends a (file, song ID) pair under a lock, keeps at most 200
 * pairs by dropping the oldest, and starts a drain only when none is running, tracked by
 * _isLoading. The drain is posted at background dispatcher priority and then runs on the thread
 * pool, taking up to 20 pairs at a time, grouping them by song ID, reading ID and Artwork for
 * those IDs under the shared query mutex, and handing the bytes to each matching file through
 * SetArtwork. The drain clears _isLoading under the same lock that adds requests, so a request
 * added while it runs is either taken by the loop or starts a new drain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using IxleLia.Query;
using NHibernate;

namespace IxleLia.Domain
{
    internal class LazyArtworkLoadingService
    {
        private readonly object _pendingRequestLock = new object();
        /// <summary>
        /// Each pair keeps the song ID as it was when the request was made, and result rows are
        /// matched against that ID rather than the file's current song.
        /// </summary>
        private readonly List<Tuple<QueuedFile, Guid>> _pendingRequests = new List<Tuple<QueuedFile, Guid>>();
        private Lazy<ISessionFactory> _sessionFactory;
        private bool _isLoading;

        public LazyArtworkLoadingService(Lazy<ISessionFactory> sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public void LoadArtwork(QueuedFile file)
        {
            if (file == null)
                return;

            // The ID is captured here, so a later change of the file's song does not change which
            // row is fetched for this request.
            Guid id = file?.Song?.ID ?? Guid.Empty;

            if (id == Guid.Empty)
                return;

            lock (_pendingRequestLock)
            {
                _pendingRequests.Add(Tuple.Create(file, id));

                // cull if we're getting out of hand

                if (_pendingRequests.Count > 200)
                    _pendingRequests.RemoveAt(0);

                // Only the call that flips _isLoading from false starts a drain; all others just
                // leave their pair for the running loop.
                if (_isLoading)
                    return;

                _isLoading = true;
            }

            Dispatcher.CurrentDispatcher.BeginInvoke((Action)LoadArtworkInternal, DispatcherPriority.Background, null);
        }

        private void LoadArtworkInternal()
        {
            Task.Run(() =>
            {
                while (true)
                {
                    List<Tuple<QueuedFile, Guid>> requests;

                    lock (_pendingRequestLock)
                    {
                        int toProcess = _pendingRequests.Count;

                        // With 45 pending pairs the loop takes 20, 20 and 5, then finds none and
                        // ends.
                        toProcess = Math.Min(toProcess, 20);

                        requests = _pendingRequests.Take(toProcess).ToList();

                        // Removing exactly the taken count from the front keeps the remaining
                        // pairs in request order.
                        _pendingRequests.RemoveRange(0, requests.Count);

                        if (requests.Count == 0)
                        {
                            _isLoading = false;
                            // Ending and clearing the flag happen inside the lock, so no pair can
                            // be added between the empty check and the flag reset without being
                            // seen.
                            break;
                        }
                    }

                    LoadArtwork(requests);
                }
            });
        }

        private void LoadArtwork(List<Tuple<QueuedFile, Guid>> requests)
        {
            // Repeated requests for the same file collapse to one entry, while different file
            // objects holding the same song share one result row.
            Dictionary<Guid, List<QueuedFile>> idToFileDict = new Dictionary<Guid, List<QueuedFile>>();

            foreach (Tuple<QueuedFile, Guid> pair in requests)
            {
                QueuedFile file = pair.Item1;
                Guid id = pair.Item2;

                if (idToFileDict.ContainsKey(id))
                {
                    List<QueuedFile> list = idToFileDict[id];

                    if (list.IndexOf(file) == -1)
                        list.Add(file);
                }
                else
                    idToFileDict.Add(id, new List<QueuedFile>() {file});
            }

            IList items = null;

            // Builds a quoted, comma-separated ID list; two IDs give 'id1','id2'.
            string inClause = "";

            foreach (KeyValuePair<Guid, List<QueuedFile>> entry in idToFileDict)
            {
                if (inClause.Length != 0)
                    inClause += ",";
                inClause += "'" + entry.Key.ToString() + "'";
            }

            string sql = string.Format("Select ID, Artwork from Song where ID in ({0})", inClause);

            // The mutex is shared with BackgroundQueryManager; during shutdown no query runs,
            // items stays null and the batch is dropped without touching any file.
            lock (BackgroundQueryManager.QueryMutex)
            {
                if (!BackgroundQueryManager.ShuttingDown)
                {
                    using (IStatelessSession session = _sessionFactory.Value.OpenStatelessSession())
                    {
                        items = session.CreateQuery(sql).List();
                    }
                }
            }

            if (items == null)
                return;


            foreach (object SqlResult in items)
            {
                // Each row is an object array of ID then Artwork, in the order selected above.
                object[] aRow = SqlResult as object[];
                if (aRow != null && aRow[0] != null)
                {
                    Guid id = (Guid)aRow[0];

                    if (idToFileDict.ContainsKey(id))
                    {
                        // A row whose Artwork is not a byte array passes null to SetArtwork.
                        byte[] bytes = aRow[1] as byte[];


                        foreach (QueuedFile file in idToFileDict[id])
                        {
                            file.SetArtwork(bytes, id);
                        }
                    }
                }
            }
        }
    }
}
