/*
 * Turns NHibernate post-insert, post-update and post-delete callbacks into one DatabaseChanged
 * event, tagging each with its change type and the entity NHibernate supplies. It receives nothing
 * until it is registered as an NHibernate event listener.
 */
using System;
using NHibernate.Event;

namespace IxleLia.Data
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

        private void InvokeDatabaseChanged(DatabaseChangedEventArgs e)
        {
            // Copying to a local means a subscriber removed between the null check and the call
            // cannot cause a NullReferenceException; with no subscribers the change is silently
            // dropped.
            EventHandler<DatabaseChangedEventArgs> handler = DatabaseChanged;

            if (handler != null)
            {
                handler(this, e);
            }
        }
    }
}
