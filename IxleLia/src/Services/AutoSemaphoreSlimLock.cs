using System.Threading;
using System;

namespace IxleLia.Services
{
    /// <summary>
    /// This can be used in a using() block to automatically block for the lifetime of the using block.
    /// </summary>
    internal class AutoSemaphoreSlimLock : IDisposable
    {
        /// <summary>
        /// Creates this class with the provided semaphore
        /// </summary>
        /// <param name="waitNow">If set, waits for the lock.</param>
        public AutoSemaphoreSlimLock(SemaphoreSlim sem, bool waitNow)
        {
            // A null semaphore is accepted; Wait and Release then only flip the flag without
            // blocking.
            _semaphore = sem;
            if (waitNow)
            {
                Wait();
            }
        }

        /// <summary>
        /// Finalizer, which releases if it is not already released
        /// </summary>
		~AutoSemaphoreSlimLock()
        {
            // The finalizer gives the count back if Dispose was never called, so a forgotten using
            // block does not leave the semaphore held for good.
            Release();
        }

        /// <summary>
        /// Releases the semaphore
        /// </summary>
        public void Dispose()
        {
            Release();
        }

        /// <summary>
        /// Releases the lock
        /// </summary>
		public void Release()
        {
            // This check outside the lock is a fast path; it is repeated inside the lock so that
            // two threads racing here release only once.
            if (!_hasLock)
            {
                return;
            }

            lock (_mutex)
            {
                if (!_hasLock)
                {
                    return;
                }

                if (_semaphore != null)
                {
                    _semaphore.Release();
                }

                _hasLock = false;
            }
        }

        /// <summary>
        /// Waits for the lock
        /// </summary>
        public void Wait()
        {
            if (_hasLock)
            {
                return;
            }

            // The semaphore wait runs while holding _mutex, so a second caller on this same object
            // blocks on the mutex rather than taking a second count.
            lock (_mutex)
            {
                if (_hasLock)
                {
                    return;
                }

                if (_semaphore != null)
                {
                    _semaphore.Wait();
                }

                // The flag is set only after Wait returns, so an exception thrown by Wait leaves
                // the object marked as not holding the lock.
                _hasLock = true;
            }
        }

        /// <summary>
        /// Returns true if this object is locking
        /// </summary>
        public bool HasLock { get { return _hasLock; } }

        /// <summary>
        /// The semaphore we are using
        /// </summary>
        protected SemaphoreSlim _semaphore;

        /// <summary>
        /// True if Wait() has been called
        /// </summary>
        protected bool _hasLock;

        /// <summary>
        /// Protects multiple threads from accessing this method simultaneously
        /// </summary>
		protected object _mutex = new object();
    }
}
