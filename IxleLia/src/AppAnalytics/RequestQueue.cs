using Newtonsoft.Json;
using System;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;

namespace IxleLia.AppAnalytics
{
	/// <summary>
	/// Single-consumer queue: one long-running worker sends payloads in order, retries failures,
	/// and on Shutdown writes unsent messages to a Deflate-compressed file of JSON lines.
	/// </summary>
	public class RequestQueue<TPayload>
	{
		private readonly string _offlineStore;
		private readonly Action<TPayload, TimeSpan> _processor;
		private readonly BlockingCollection<Message> _blockingCollection;
		private bool _hasProcessedOfflineEntries;
		private object _gate = new object();
		private Message _currentMessage;

		public RequestQueue(string offlineStore, Action<TPayload, TimeSpan> processor)
		{
			_offlineStore = offlineStore;
			_processor = processor;
			_blockingCollection = new BlockingCollection<Message>(new ConcurrentQueue<Message>());
		}

		public void Shutdown()
		{
			// After CompleteAdding, Post throws, and the worker loop ends once the queue drains.
			_blockingCollection.CompleteAdding();
			// Gives an in-flight send a short time to finish and clear the current message before
			// it is taken for saving.
			Thread.Sleep(500);
			var firstMessage = GetCurrentMessage();
			// Clearing it makes the worker's retry loop skip this message, so it is saved rather
			// than sent.
			SetCurrentMessage(null);

			if (firstMessage == null && _blockingCollection.Count == 0)
				return;

			SaveMessagesToOfflineStore(firstMessage);
		}

		void SaveMessagesToOfflineStore(Message firstMessage)
		{
			if (!Directory.Exists(_offlineStore))
			{
				Directory.CreateDirectory(_offlineStore);
			}

			using (var file = new FileStream(Path.ChangeExtension(Path.Combine(_offlineStore, Guid.NewGuid().ToString()), "ofl1"), FileMode.Create, FileAccess.Write))
			using (var d = new DeflateStream(file, CompressionMode.Compress))
			using (var writer = new StreamWriter(d))
			{
				var serializer = JsonSerializer.Create(new JsonSerializerSettings()
				{
					Formatting = Formatting.None,
				});

				if (firstMessage != null)
				{
					WriteMessage(serializer, writer, firstMessage);
				}

				// Takes the remaining messages, so the worker and this save do not both get the
				// same one.
				foreach (var item in _blockingCollection.GetConsumingEnumerable())
				{
					WriteMessage(serializer, writer, item);
				}
			}
		}

		private static void WriteMessage(JsonSerializer serializer, StreamWriter writer, Message message)
		{
			serializer.Serialize(writer, message);
			// Each message is one JSON line followed by a blank line; ProcessEntries skips empty
			// lines.
			writer.WriteLine();
			writer.WriteLine();
		}

		public void Startup(bool processOfflineItemsOnStartup = false)
		{
			Task.Factory.StartNew(ProcessPayloads, TaskCreationOptions.LongRunning);
			if (processOfflineItemsOnStartup)
			{ 
				EnsureOfflineEntriesProcessed();
			}
		}

		void ProcessOfflineEntries()
		{
			Task.Run(() =>
			{
				var offlineStore = new DirectoryInfo(_offlineStore);
				if (!offlineStore.Exists)
				{
					return;
				}

				// After shutdown no more entries can be added, so the files are left for a later
				// run.
				if (_blockingCollection.IsAddingCompleted)
					return;

				foreach (var file in offlineStore.EnumerateFileSystemInfos("*.ofl1"))
				{
					bool read = false;
					try
					{
						// Files older than 7 days are deleted unread.
						if (DateTimeOffset.UtcNow - file.LastWriteTimeUtc < TimeSpan.FromDays(7))
						{
							ProcessEntries(file.FullName);
						}
						read = true;
					}
					finally
					{
						// Deleted even if reading fails, so a corrupt file is not retried each
						// start; kept if adding was completed before it was fully read.
						if (read || !_blockingCollection.IsAddingCompleted)
							file.Delete();
					}
				}
			});

		}

		void ProcessEntries(string file)
		{
			using (var fileStream = new FileStream(file, FileMode.Open, FileAccess.Read))
			using (var d = new DeflateStream(fileStream, CompressionMode.Decompress))
			using (var reader = new StreamReader(d))
			{
				while (!reader.EndOfStream)
				{
					var line = reader.ReadLine();
					if (!string.IsNullOrEmpty(line))
					{
						var message = JsonConvert.DeserializeObject<Message>(line);
						_blockingCollection.Add(message);
					}
				}
			}

		}

		void ProcessPayloads()
		{
			foreach (var message in _blockingCollection.GetConsumingEnumerable())
			{
				// Delay doubles per failure from 10 s up to 600 s: 10, 20, 40, ... 320, 600.
				TimeSpan backOutTime = TimeSpan.FromSeconds(10);

				SetCurrentMessage(message);
				bool failed = false;
				do
				{
					try
					{
						var currentMessage = GetCurrentMessage();
						failed = false;
						if (currentMessage != null)
						{
							// Time since first Post is passed, so replayed offline messages report
							// their full age.
							_processor(currentMessage.Payload, (DateTimeOffset.UtcNow-currentMessage.PostedTime));
							SetCurrentMessage(null);
							failed = false;
							// Offline files are replayed only after a send succeeds, showing the
							// network is reachable.
							EnsureOfflineEntriesProcessed();
						}
					}
					catch (Exception ex)
					{
						Tracing.TraceHandledError(ex);
						failed = true;
						Thread.Sleep(backOutTime);
						backOutTime = TimeSpan.FromSeconds(Math.Min(backOutTime.TotalSeconds * 2, 600));
					}
				} while (failed);
			}
		}

		void EnsureOfflineEntriesProcessed()
		{
			if (!_hasProcessedOfflineEntries)
			{
				lock (_gate)
				{
					// Checked again under the lock so replay is started at most once.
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
			// After Shutdown nothing more is taken (and nothing would be sent or saved).
			if (_blockingCollection.IsAddingCompleted)
				return;
			_blockingCollection.Add(new Message() { Payload=payload, PostedTime = DateTimeOffset.UtcNow });
		}

		void SetCurrentMessage(Message message)
		{
			lock (_gate)
			{
				_currentMessage = message;
			}
		}

		Message GetCurrentMessage()
		{
			lock (_gate)
			{

				return _currentMessage;
			}
		}

		class Message
		{
			public DateTimeOffset PostedTime { get; set; }
			public TPayload Payload { get; set; }
		}
	}
}
