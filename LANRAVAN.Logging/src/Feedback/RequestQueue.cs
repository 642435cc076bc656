/*
 * A producer/consumer queue that saves unsent work to disk. Post adds timestamped messages to a
 * BlockingCollection. One long-running consumer, started by Startup, hands each payload to the
 * processor and retries the same message with doubling delays while it throws. The message in
 * flight is kept in _currentMessage under _gate, so Wait and Shutdown can tell whether work
 * remains. Shutdown writes that message and everything still queued to a Deflate-compressed file
 * of JSON lines. A later instance reads those files back into the queue, either at startup or
 * after its first successful send, and deletes each file.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace LANRAVAN.Logging.Feedback
{
    /// <summary>
    /// This is a standard producer/consumer, the ultimate aim of this was to have it use an events based model.
    /// Instead, it requires startup to be called to begin processing the queue, however this could be extended in future if required
    /// </summary>
    /// <typeparam name="TPayload"></typeparam>
    public class RequestQueue<TPayload>
    {
        private readonly string _offlineStore;
        private readonly Action<TPayload, TimeSpan> _processor;
        private readonly BlockingCollection<Message> _blockingCollection;
        /// <summary>
        /// Set once replay has been started, either by Startup or by the first successful send,
        /// so the folder is scanned only once.
        /// </summary>
        private bool _hasProcessedOfflineEntries = false;
        /// <summary>
        /// The message being processed or retried; null when idle. Always read and written through
        /// Get/SetCurrentMessage under _gate.
        /// </summary>
        private Message _currentMessage;
        /// <summary>
        /// Guards _currentMessage and the double-checked replay flag.
        /// </summary>
        private object _gate = new object();
        /// <summary>
        /// Messages added and not yet sent. The consumer takes a message off the queue a moment
        /// before it becomes _currentMessage; this count covers that moment, so Wait and Shutdown
        /// do not take a message being picked up for no work left.
        /// </summary>
        private int _unsentCount;

        public RequestQueue(string offlineStore, Action<TPayload, TimeSpan> processor)
        {
            _offlineStore = offlineStore;
            _processor = processor;
            // The ConcurrentQueue backing gives first-in, first-out order, with no bound on size.
            _blockingCollection = new BlockingCollection<Message>(new ConcurrentQueue<Message>());
        }

        public void Shutdown()
        {
            // After this, Post throws, and the consumer's loop ends once the queue is empty.
            _blockingCollection.CompleteAdding();
            // A single fixed 500 ms grace period for work still pending; it does not wait until
            // that work is done.
            if (Volatile.Read(ref _unsentCount) > 0)
            {
                Thread.Sleep(500);
            }

            // The message still in flight is taken for saving, and clearing the field hands it
            // over to the offline file.
            var firstMessage = GetCurrentMessage();
            SetCurrentMessage(null);
            if (firstMessage == null && _blockingCollection.Count == 0)
                return; //Nothing to store

            SaveMessagesToOfflineStore(firstMessage);
        }

        /// <summary>
        /// This also completes adding, so no Post is accepted afterwards. It then checks every 10
        /// ms until the queue is idle or timeoutMs has passed. For example, with timeoutMs 2000 and
        /// a message stuck in retries, it returns after about 2 s.
        /// </summary>
        public void Wait(int timeoutMs)
        {
            _blockingCollection.CompleteAdding();
            var start = DateTime.Now.Ticks;
            do
            {
                if (Volatile.Read(ref _unsentCount) <= 0)
                {
                    break;
                }

                Thread.Sleep(10);

            } while ((new TimeSpan(DateTime.Now.Ticks) - new TimeSpan(start)).TotalMilliseconds <= timeoutMs);
        }

        private void SaveMessagesToOfflineStore(Message firstMessage)
        {
            if (!Directory.Exists(_offlineStore))
                Directory.CreateDirectory(_offlineStore);

            // A random GUID file name with the .ofl1 extension, which the "*.ofl1" pattern matches
            // on replay.
            var file = Path.ChangeExtension(Path.Combine(_offlineStore, Guid.NewGuid().ToString()), "ofl1");
            using (var stream = new FileStream(file, FileMode.Create, FileAccess.Write))
            using (var zipper = new DeflateStream(stream, CompressionMode.Compress))
            using (var writer = new StreamWriter(zipper))
            {
                // Formatting.None keeps each message on one line; ProcessEntries relies on this to
                // read one JSON object per line.
                var serializer = JsonSerializer.Create(new JsonSerializerSettings { Formatting = Formatting.None });

                if (firstMessage != null)
                    WriteMessage(serializer, writer, firstMessage);

                foreach (var message in _blockingCollection.GetConsumingEnumerable())
                {
                    WriteMessage(serializer, writer, message);
                }
            }
        }

        private static void WriteMessage(JsonSerializer serializer, StreamWriter writer, Message message)
        {
            serializer.Serialize(writer, message);
            // Two line breaks leave a blank line between records; the reader skips empty lines.
            writer.WriteLine();
            writer.WriteLine();
        }

        /// <summary>
        /// Call this once; each call starts another consumer. Messages posted earlier stay queued
        /// until it runs.
        /// </summary>
        public void Startup(bool processOfflineItemsOnStartup = false)
        {

            //Kick off the consumer thread
            Task.Factory.StartNew(ProcessPayloads,TaskCreationOptions.LongRunning ); 

            //Kick off the offline processing, this isn't critical to all implementations hence the boolean
            if (processOfflineItemsOnStartup)
                EnsureOfflineEntriesProcessed(); //Fire and forget
        }

        /// <summary>
        /// Runs on the thread pool. Files older than 7 days are deleted without being replayed; for
        /// example, a file from 8 days ago is deleted unread, while one from 2 days ago is loaded.
        /// Every file is deleted in the finally block even when reading it throws, and the
        /// exception stays inside the task; a file is kept if adding was completed before it was
        /// fully read.
        /// </summary>
        private void ProcessOfflineEntries()
        {
            Task.Run(() =>
            {
                var dir = new DirectoryInfo(_offlineStore);
                if (!dir.Exists)
                    return;

                // Skips replay once Wait or Shutdown has completed the queue.
                if (_blockingCollection.IsAddingCompleted)
                    return;

                foreach (var file in dir.EnumerateFileSystemInfos("*.ofl1"))
                {
                    var read = false;
                    try
                    {
                        if (DateTimeOffset.UtcNow - file.LastWriteTimeUtc < TimeSpan.FromDays(7))
                            ProcessEntries(file.FullName);
                        read = true;
                    }
                    finally
                    {
                        if (read || !_blockingCollection.IsAddingCompleted)
                            file.Delete();
                    }
                }
            });
        }

        private void ProcessEntries(string file)
        {
            using (var stream = new FileStream(file, FileMode.Open, FileAccess.Read))
            using (var unZipper = new DeflateStream(stream, CompressionMode.Decompress))
            using (var reader = new StreamReader(unZipper))

                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    if (string.IsNullOrEmpty(line))
                        continue;
                    // Each non-empty line is one Message. Its PostedTime is kept, so the
                    // processor's age offset counts from the original post.
                    var item = JsonConvert.DeserializeObject<Message>(line);
                    _blockingCollection.Add(item);
                    Interlocked.Increment(ref _unsentCount);
                }
        }

        /// <summary>
        /// Blocks waiting for items, and ends only after adding is complete and the queue is empty.
        /// </summary>
        private void ProcessPayloads()
        {
            foreach (var message in _blockingCollection.GetConsumingEnumerable())
            {
                // The delay starts again at 10 s for each new message.
                var delayTime = TimeSpan.FromSeconds(10);
                SetCurrentMessage(message);
                bool needsRetry = false;
                do
                {
                    try
                    {
                        var messageToProcess = GetCurrentMessage();
                        if (messageToProcess != null)
                        {
                            // The second argument is the message's age. For example, a message
                            // replayed from disk that was posted an hour ago gets about 1 h.
                            _processor(messageToProcess.Payload, DateTimeOffset.UtcNow - messageToProcess.PostedTime);
                            SetCurrentMessage(null);
                            Interlocked.Decrement(ref _unsentCount);
                            needsRetry = false;
                            // The first success triggers replay from disk, so cached reports are
                            // loaded once the service has been reached.
                            EnsureOfflineEntriesProcessed();
                        }
                        else
                            needsRetry = false; // Shutdown took the message for the offline store
                    }
                    catch (Exception)
                    {
                        needsRetry = true;
                        Thread.Sleep(delayTime);
                        // Delays run 10, 20, 40, 80, 160, 320 s, then stay at 600 s, since
                        // min(640, 600) is 600.
                        delayTime = TimeSpan.FromSeconds(Math.Min(delayTime.TotalSeconds * 2, 600)); //Backoff but with a cap
                        continue;
                    }
                } while (needsRetry);
            }
        }

        private void EnsureOfflineEntriesProcessed()
        {
            if (!_hasProcessedOfflineEntries)
            {
                lock (_gate)
                {
                    if (!_hasProcessedOfflineEntries)
                    {
                        ProcessOfflineEntries();
                        _hasProcessedOfflineEntries = true;
                    }
                }
            }
        }

        public void Post(TPayload payload)
        {
            _blockingCollection.Add(new Message { Payload = payload, PostedTime = DateTimeOffset.UtcNow });
            Interlocked.Increment(ref _unsentCount);

        }

        private void SetCurrentMessage(Message message)
        {
            lock (_gate)
            {
                _currentMessage = message;
            }
        }

        private Message GetCurrentMessage()
        {
            lock (_gate)
            {
                return _currentMessage;
            }
        }

        private class Message
        {
            public DateTimeOffset PostedTime { get; set; }
            public TPayload Payload { get; set; }
        }
    }
}
