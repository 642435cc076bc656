/*
 * Tests three observable collections. A range add raises a single reset. A keyed collection drops
 * removed items from its lookup, even when the items are chosen by a query over the collection
 * itself. A child-monitoring collection stops reporting property changes of children that were
 * replaced or cleared out.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using IxleLia.Framework.Collections;
using IxleLia.Framework.INPC;
using Xunit;

namespace IxleLia.Tests.Framework
{
    public class CollectionTests
    {
        /// <summary>
        /// Touch raises PropertyChanged for "Value" without any backing property, just to trigger
        /// child notifications.
        /// </summary>
        private class Item : Observable
        {
            public void Touch() => OnPropertyChanged("Value");
        }

        [Fact]
        public void AddRange_raises_one_reset_for_the_whole_batch()
        {
            var collection = new BulkUpdateObservableCollection<string>();
            var actions = new List<NotifyCollectionChangedAction>();
            collection.CollectionChanged += (s, e) => actions.Add(e.Action);

            // Three items added as one batch must raise one Reset, not three Add events.
            collection.AddRange(new[] { "a", "b", "c" });

            Assert.Equal(NotifyCollectionChangedAction.Reset, Assert.Single(actions));
            Assert.Equal(new[] { "a", "b", "c" }, collection);
        }

        [Fact]
        public void Items_picked_from_the_lookup_collection_itself_are_removed_and_no_longer_found()
        {
            // Items are keyed by hash code, so GetByKey can look up each instance.
            var collection = new BulkUpdateObservableCollectionWithLookup<Item, int>(i => i.GetHashCode());
            var kept = new Item();
            var removed = new Item();
            collection.AddRange(new[] { removed, kept });

            // Where is lazy and enumerates the same collection RemoveRange changes; this is the
            // case under test.
            collection.RemoveRange(collection.Where(i => i == removed));

            Assert.Equal(new[] { kept }, collection);
            // A null result shows the lookup was updated as well as the list.
            Assert.Null(collection.GetByKey(removed.GetHashCode()));
        }

        [Fact]
        public void Replaced_and_cleared_children_are_no_longer_monitored()
        {
            var collection = new ChildMonitoringBulkUpdateObservableCollection<Item>();
            var changedChildren = new List<object>();
            collection.ChildPropertyChanged += (s, e) => changedChildren.Add(e.ChildObject);
            var replaced = new Item();
            var cleared = new Item();
            var kept = new Item();

            collection.Add(replaced);
            // The indexer replaces the first child, so replaced must stop being watched.
            collection[0] = cleared;
            // ClearAndAddRange drops cleared and adds kept. After this only kept's Touch may be
            // reported.
            collection.ClearAndAddRange(new[] { kept });
            replaced.Touch();
            cleared.Touch();
            kept.Touch();

            Assert.Equal(new object[] { kept }, changedChildren);
        }
    }
}
