using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.Framework.Collections;

namespace IxleLia.Query
{
	/// <summary>
	/// Shared between the background task and the UI. Results fills in bulk, RowCount is
	/// observable, and Completed fires at most once.
	/// </summary>
	public class BackgroundQueryResult<TResult>
	{
		readonly CancellationTokenSource _cancellationTokenSource;
		/// <summary>
		/// Replay buffer of 1, so a late subscriber to Completed still sees completion.
		/// </summary>
		readonly ReplaySubject<Unit> _completedSubject = new ReplaySubject<Unit>(1);
		/// <summary>
		/// Starts as null, meaning the count is not known yet.
		/// </summary>
		readonly BehaviorSubject<int?> _rowCountSubject = new BehaviorSubject<int?>(default(int?));
		readonly Task _task;
		bool _hasCompleted;

		public BackgroundQueryResult(CancellationTokenSource cancellationTokenSource)
		{
			_cancellationTokenSource = cancellationTokenSource;
			Results = new BulkUpdateObservableCollection<TResult>();
		}

		public Task Task { get; set; }

		public void Cancel()
		{
			_cancellationTokenSource.Cancel();
		}

		public bool IsCancellationRequested
		{
			get { return _cancellationTokenSource.IsCancellationRequested; }
		}

		public IObservable<int?> RowCountObservable => _rowCountSubject;

		public int? RowCount
		{
			// BehaviorSubject always holds a value, so this returns at once and never blocks.
			get { return _rowCountSubject.Take(1).First(); }
			internal set { _rowCountSubject.OnNext(value); }
		}

		public IObservable<Unit> Completed
		{
			get { return _completedSubject; }
		}

		/// <summary>
		/// After cancellation, HasCompleted becomes true but Completed is never signalled, so
		/// subscribers get no notification.
		/// </summary>
		public void Complete()
		{
			_hasCompleted = true;
			if (!_cancellationTokenSource.IsCancellationRequested)
			{
				_completedSubject.OnNext(Unit.Default);
			}
		}

		public void Failed()
		{
			_hasCompleted = true;
		}

		public bool HasCompleted
		{
			// Also true when the task was cancelled before it ran, since then neither Complete nor
			// Failed is called.
			get { return _hasCompleted || Task?.IsCanceled == true; }
		}

		public void AppendResults(IEnumerable<TResult> results)
		{
			Results.AddRange(results);
		}

		public BulkUpdateObservableCollection<TResult> Results { get; private set; }
	}
}
