using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using IxleLia.UI;
using IxleLia.Services;
using NHibernate;
using NHibernate.Linq;

namespace IxleLia.Query
{
	/// <summary>
	/// Runs library queries on the database scheduler; every query holds the shared static mutex,
	/// so only one runs at a time across all instances.
	/// </summary>
	class BackgroundQueryManager : IBackgroundQueryManager, IService
	{
		readonly Lazy<ISessionFactory> _sessionFactory;
		/// <summary>
		/// Static so that one Shutdown call stops queries started by any instance; read and written
		/// under _mutex.
		/// </summary>
		static bool _shutdown = false;
		static object _mutex = new object();

		/// <summary>
		/// Exposed so other code can serialize its own database work with these queries.
		/// </summary>
		public static object QueryMutex
		{
			get { return _mutex; }
		}
		public static bool ShuttingDown => _shutdown;

		public BackgroundQueryManager(Lazy<ISessionFactory> sessionFactory)
		{
			_sessionFactory = sessionFactory;
		}

		/// <summary>
		/// Taking the lock waits for a running query to finish; queries that start later return
		/// without touching the database.
		/// </summary>
		public void Shutdown()
		{
			lock (_mutex)
			{
				_shutdown = true;
			}
		}

		/// <summary>
		/// Returns at once; the caller watches the result for rows, the row count and completion.
		/// The token only stops a task that has not started yet.
		/// </summary>
		public BackgroundQueryResult<TEntity> BeginQuery<TEntity>(IEnumerable<Action<IQueryOver<TEntity, TEntity>>> queryModifiers) where TEntity : class
		{
			var cancellationTokenSource = new CancellationTokenSource();
			var result = new BackgroundQueryResult<TEntity>(cancellationTokenSource);
			var task = Task.Factory.StartNew(() =>
			{
				lock (_mutex)
				{
					// Set only after Complete, so any exception or early exit marks the result as
					// Failed in the finally block.
					bool successful = false;
					try
					{
						// After shutdown the query returns early, so successful stays false and
						// the result is marked Failed instead of Completed.
						if (_shutdown)
						{
							return;
						}
						// A stateless session keeps no first-level cache, so loaded entities are
						// not tracked and are not held by the session.
						using (var stateless = _sessionFactory.Value.OpenStatelessSession())
						{
							var queryOver = stateless.QueryOver<TEntity>();
							foreach (var modifier in queryModifiers)
							{
								modifier(queryOver);
							}
							// The count runs before the list and is published first, so observers
							// may see RowCount while Results is still empty.
							var rowCount = queryOver.RowCount();
							result.RowCount = rowCount;
							result.AppendResults(queryOver.List());
							result.Complete();
						}
						successful = true;
					}
					finally
					{
						if (!successful)
						{
							result.Failed();
						}
					}
				}
			}, cancellationTokenSource.Token, TaskCreationOptions.None, Schedulers.DatabaseUpdate);
			result.Task = task;
			return result;
		}

		/// <summary>
		/// Projection overload: each row is an object[] with one value per column expression, in
		/// the same order. Null columns leave the query unprojected.
		/// </summary>
		public BackgroundQueryResult<object[]> BeginQuery<TEntity>(IEnumerable<Action<IQueryOver<TEntity, TEntity>>> queryModifiers, Expression<Func<TEntity, object>>[] columns) where TEntity : class
		{
			var cancellationTokenSource = new CancellationTokenSource();
			var result = new BackgroundQueryResult<object[]>(cancellationTokenSource);
			var task = Task.Factory.StartNew(() =>
			{
				lock (_mutex)
				{
					bool successful = false;
					try
					{
						if (_shutdown)
						{
							return;
						}
						using (var stateless = _sessionFactory.Value.OpenStatelessSession())
						{
							var queryOver = stateless.QueryOver<TEntity>();
							foreach (var modifier in queryModifiers)
							{
								modifier(queryOver);
							}
							// Applied after the modifiers so they cannot replace the projection;
							// with null columns each entity is returned as a one-element row.
							SetQueryColumns(queryOver, columns);
							var rowCount = queryOver.RowCount();
							result.RowCount = rowCount;
							result.AppendResults(columns == null
								? queryOver.List().Select(e => new object[] { e })
								: queryOver.List<object[]>());
							result.Complete();
						}
						successful = true;
					}
					finally
					{
						if (!successful)
						{
							result.Failed();
						}
					}
				}
			}, cancellationTokenSource.Token, TaskCreationOptions.None, Schedulers.DatabaseUpdate);


			result.Task = task;
			return result;
		}

		/// <summary>
		/// Runs a caller-supplied query under the same mutex. It never sets RowCount, so RowCount
		/// stays null.
		/// </summary>
		public BackgroundQueryResult<TEntity> BeginQuery<TEntity>(Func<IEnumerable<TEntity>> queryFunc) where TEntity : class
		{
			var cancellationTokenSource = new CancellationTokenSource();
			var result = new BackgroundQueryResult<TEntity>(cancellationTokenSource);
			var task = Task.Factory.StartNew(() =>
			{
				lock (_mutex)
				{
					bool successful = false;
					try
					{
						if (_shutdown)
						{
							return;
						}

						var entities = queryFunc();
						result.AppendResults(entities);
						result.Complete();
						successful = true;
					}
					finally
					{
						if (!successful)
						{
							result.Failed();
						}
					}
				}
			}, cancellationTokenSource.Token, TaskCreationOptions.None, Schedulers.DatabaseUpdate);


			result.Task = task;
			return result;
		}

		void SetQueryColumns<TEntity>(IQueryOver<TEntity, TEntity> query, Expression<Func<TEntity, object>>[] columns) where TEntity : class
		{
			if (columns == null)
				return;

			query.Select(columns);
		}

		/// <summary>
		/// Page size for LoadResultsIncrementally; RowCount must be set before that method is
		/// called.
		/// </summary>
		private const int PageSize = 5000;

		static void LoadResultsIncrementally<TEntity>(BackgroundQueryResult<TEntity> result, IQueryOver<TEntity, TEntity> query) where TEntity : class
		{
			// Number of pages, rounded up: 12001 rows / 5000 gives 3 pages. A null or zero
			// RowCount gives no pages.
			var totalPages = (int)Math.Ceiling(((decimal)result.RowCount) / PageSize);
			for (var i = 0; i < totalPages; i++)
			{
				if (result.IsCancellationRequested)
				{
					break;
				}
				// Each page is read from a clone so Skip/Take do not pile up on the shared query.
				var q = (IQueryOver<TEntity, TEntity>)query.Clone();
				var items = q.Skip(i * PageSize).Take(PageSize).List();
				result.AppendResults(items);
			}
		}
	}
}
