/*
 * Runs an action when disposed, once; for scopes such as "defer notifications until disposed".
 */
using System;
using System.Threading;

namespace IxleLia.Framework
{
    public class ActionDisposable : IDisposable
    {
        private Action _action;

        public ActionDisposable(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            Interlocked.Exchange(ref _action, null)?.Invoke();
        }
    }
}
