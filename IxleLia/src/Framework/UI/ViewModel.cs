/*
 * Base class of the view models. The view reports its lifecycle through the IViewModel Notify*
 * methods (NotifyViewModelOfLifecycleEventsBehavior); these keep IsViewLoaded and the Unloaded
 * stream up to date themselves and then call the virtual On* hooks, so an override that does not
 * call the base still gets correct state. IsViewLoaded is already true while OnViewLoaded runs.
 * Commands caches the view model's commands.
 */
using System;
using System.Reactive;
using System.Reactive.Subjects;

namespace IxleLia.Framework.UI
{
    public class ViewModel : NotifyingObject, IViewModel
    {
        private readonly Subject<Unit> _unloaded = new Subject<Unit>();

        public CommandHolder Commands { get; } = new CommandHolder();

        /// <summary>
        /// Fires each time the view is unloaded; subscriptions made on load end with
        /// TakeUntil(Unloaded).
        /// </summary>
        public IObservable<Unit> Unloaded => _unloaded;

        public bool IsViewLoaded { get; private set; }

        public void NotifyViewLoaded()
        {
            // A second Loaded without an Unloaded in between (a view re-parented in the tree)
            // would otherwise set up every subscription twice.
            if (IsViewLoaded)
            {
                return;
            }

            IsViewLoaded = true;
            RaisePropertyChanged(nameof(IsViewLoaded));
            OnViewLoaded();
        }

        public void NotifyViewUnloaded()
        {
            if (!IsViewLoaded)
            {
                return;
            }

            IsViewLoaded = false;
            _unloaded.OnNext(Unit.Default);
            RaisePropertyChanged(nameof(IsViewLoaded));
            OnViewUnloaded();
        }

        public void NotifyViewVisible()
        {
            OnViewVisible();
        }

        public void NotifyViewInvisible()
        {
            OnViewInvisible();
        }

        protected virtual void OnViewLoaded()
        {
        }

        protected virtual void OnViewUnloaded()
        {
        }

        protected virtual void OnViewVisible()
        {
        }

        protected virtual void OnViewInvisible()
        {
        }
    }
}
