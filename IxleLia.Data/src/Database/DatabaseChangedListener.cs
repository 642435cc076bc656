/*
 * Turns NHibernate post-insert, post-update and post-delete callbacks into one .NET event. Each
 * callback wraps the affected entity and its change kind in a DatabaseChangedEventArgs and raises
 * DatabaseChanged with this listener as the sender.
 */
using NHibernate.Event;
using System;

namespace IxleLia.Data.Database
{
    public class DatabaseChangedListener : IPostUpdateEventListener, IPostInsertEventListener, IPostDeleteEventListener
    {
        public event EventHandler<DatabaseChangedEventArgs> DatabaseChanged;

        public void OnPostUpdate(PostUpdateEvent @event)
        {
            InvokeDatabaseChanged(new DatabaseChangedEventArgs(DatabaseChangeType.Update, @event.Entity));
        }

        public void OnPostInsert(PostInsertEvent @event)
        {
            InvokeDatabaseChanged(new DatabaseChangedEventArgs(DatabaseChangeType.Insert, @event.Entity));
        }

        public void OnPostDelete(PostDeleteEvent @event)
        {
            InvokeDatabaseChanged(new DatabaseChangedEventArgs(DatabaseChangeType.Delete, @event.Entity));
        }

        void InvokeDatabaseChanged(DatabaseChangedEventArgs e)
        {
            // The delegate is copied to a local first, so a subscriber removing itself between the
            // null check and the call cannot make the call hit null.
            var handler = DatabaseChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
