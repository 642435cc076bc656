using System;
using System.Collections.Concurrent;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace IxleLia.Online
{
	/// <summary>
	/// Background queue that hands each posted payload to the processor one at a time, retrying a
	/// failed payload until it succeeds.
	/// </summary>
	public class RequestQueue<TPayload>
	{
		private readonly string _offlineStore;

		private readonly Action<TPayload, TimeSpan> _processor;

		private readonly BlockingCollection<Message> _blockingCollection;

		private bool _hasProcessedOfflineEntries;

		private Message _currentMessage;

		private object _gate = new object();

		public RequestQueue(string offlineStore, Action<TPayload, TimeSpan> processor)
		{
			_offlineStore = offlineStore;
			_processor = processor;
			_blockingCollection = new BlockingCollection<Message>(new ConcurrentQueue<Message>());
		}

		public void Shutdown()
		{
			// Stops new posts first, so the pending set can only shrink while it is saved.
			_blockingCollection.CompleteAdding();
			// Gives the worker a moment to finish its current call before the in-flight message is
			// taken.
			Thread.Sleep(500);
			Message currentMessage = GetCurrentMessage();
			SetCurrentMessage(null);
			// A file is written only when something is pending, so empty shutdowns leave no file.
			if (currentMessage != null || _blockingCollection.Count != 0)
			{
				SaveMessagesToOfflineStore(currentMessage);
			}
		}

		public void Wait(int timeoutMs)
		{
			_blockingCollection.CompleteAdding();
			// Ticks converted to milliseconds give an absolute clock value; only the difference to
			// later readings matters.
			double startMilliseconds = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
			while (true)
			{
				if (GetCurrentMessage() != null || _blockingCollection.Count != 0)
				{
					Thread.Sleep(10);
					// Waiting ends once the queue is empty and idle, or once more than timeoutMs
					// has passed.
					if (new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds - startMilliseconds <= timeoutMs)
					{
						continue;
					}
				}
				break;
			}
		}

		private void SaveMessagesToOfflineStore(Message firstMessage)
		{
			if (!Directory.Exists(_offlineStore))
			{
				Directory.CreateDirectory(_offlineStore);
			}
			// Each shutdown writes its own file under a new GUID with extension "ofl1", the
			// pattern that ProcessOfflineEntries reads back.
			FileStream stream = new FileStream(Path.ChangeExtension(Path.Combine(_offlineStore, Guid.NewGuid().ToString()), "ofl1"), FileMode.Create, FileAccess.Write);
			try
			{
				DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Compress);
				try
				{
					StreamWriter streamWriter = new StreamWriter(deflateStream);
					try
					{
						JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
						{
							Formatting = Formatting.None
						});
						// The interrupted message goes first so that it is resent before the rest.
						if (firstMessage != null)
						{
							WriteMessage(serializer, streamWriter, firstMessage);
						}
						// The collection is already completed, so this drains the remaining items
						// and ends instead of blocking.
						foreach (Message current in _blockingCollection.GetConsumingEnumerable())
						{
							WriteMessage(serializer, streamWriter, current);
						}
					}
					finally
					{
						streamWriter.Dispose();
					}
				}
				finally
				{
					deflateStream.Dispose();
				}
			}
			finally
			{
				stream.Dispose();
			}
		}

		private static void WriteMessage(JsonSerializer serializer, StreamWriter writer, Message message)
		{
			// Formatting.None keeps each message on one line; ProcessEntries reads one message per
			// line and skips blank lines.
			serializer.Serialize(writer, message);
			writer.WriteLine();
			writer.WriteLine();
		}

		public void Startup(bool processOfflineItemsOnStartup = false)
		{
			// LongRunning gives the consumer loop its own thread, because it blocks for the life
			// of the queue.
			Task.Factory.StartNew(ProcessPayloads, TaskCreationOptions.LongRunning);
			if (processOfflineItemsOnStartup)
			{
				EnsureOfflineEntriesProcessed();
			}
		}

		private void ProcessOfflineEntries()
		{
			Task.Run(delegate
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(_offlineStore);
				// Offline files are not loaded once shutdown has begun, because Add would throw
				// after CompleteAdding.
				if (directoryInfo.Exists && !_blockingCollection.IsAddingCompleted)
				{
					foreach (FileSystemInfo item in directoryInfo.EnumerateFileSystemInfos("*.ofl1"))
					{
						bool keep = false;
						try
						{
							// Files seven days old or older are skipped without being sent, yet
							// still deleted by the finally block.
							if (DateTimeOffset.UtcNow - item.LastWriteTimeUtc >= TimeSpan.FromDays(7.0))
							{
								continue;
							}
							ProcessEntries(item.FullName);
						}
						catch (InvalidOperationException) when (_blockingCollection.IsAddingCompleted)
						{
							keep = true;
						}
						finally
						{
							// Every file is deleted even when reading it throws, so a damaged file
							// is never read again; a file whose reload shutdown interrupted is kept.
							if (!keep)
							{
								item.Delete();
							}
						}
					}
				}
			});
		}

		private void ProcessEntries(string file)
		{
			FileStream stream = new FileStream(file, FileMode.Open, FileAccess.Read);
			try
			{
				DeflateStream deflateStream = new DeflateStream(stream, CompressionMode.Decompress);
				try
				{
					StreamReader streamReader = new StreamReader(deflateStream);
					try
					{
						while (!streamReader.EndOfStream)
						{
							string text = streamReader.ReadLine();
							if (!string.IsNullOrEmpty(text))
							{
								// Each line is one message written by WriteMessage.
								Message item = JsonConvert.DeserializeObject<Message>(text);
								_blockingCollection.Add(item);
							}
						}
					}
					finally
					{
						streamReader.Dispose();
					}
				}
				finally
				{
					deflateStream.Dispose();
				}
			}
			finally
			{
				stream.Dispose();
			}
		}

		private void ProcessPayloads()
		{
			foreach (Message current in _blockingCollection.GetConsumingEnumerable())
			{
				// Retry delay for the current message: 10, 20, 40 ... seconds, capped at 600.
				TimeSpan retryDelay = TimeSpan.FromSeconds(10.0);
				SetCurrentMessage(current);
				bool needsRetry = false;
				do
				{
					try
					{
						Message currentMessage = GetCurrentMessage();
						needsRetry = false;
						if (currentMessage != null)
						{
							// The processor receives the payload's age measured from the time it
							// was posted.
							_processor(currentMessage.Payload, DateTimeOffset.UtcNow - currentMessage.PostedTime);
							SetCurrentMessage(null);
							needsRetry = false;
							// Saved files are loaded only after the first successful send, so the
							// service is reachable before old requests are queued again.
							EnsureOfflineEntriesProcessed();
						}
					}
					catch (Exception innerException)
					{
						Tracing.TraceHandledError(innerException);
						needsRetry = true;
						Thread.Sleep(retryDelay);
						retryDelay = TimeSpan.FromSeconds(Math.Min(retryDelay.TotalSeconds * 2.0, 600.0));
					}
				}
				while (needsRetry);
			}
		}

		private void EnsureOfflineEntriesProcessed()
		{
			if (!_hasProcessedOfflineEntries)
			{
				// Double-checked so that saved files are queued only once.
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
			_blockingCollection.Add(new Message
			{
				Payload = payload,
				PostedTime = DateTimeOffset.UtcNow
			});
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
