/*
 * Keeps a view model's IList in step with the selected items of a DataGrid or ListBox through the
 * SynchronizedSelectedItems attached property. Setting the property creates a private
 * SynchronizationManager, stored on the element in a second attached property, and hooks Loaded
 * and Unloaded so that synchronizing runs only while the element is loaded. The manager picks a
 * two-list synchronizer for multi-select modes and a selector synchronizer for single selection.
 * It also watches SelectionMode, so changing the mode at run time tears synchronizing down and
 * restarts it with the matching kind.
 */
using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace IxleLia.Framework.UI
{
    public static class MultiSelectorBehaviours
    {
        /// <summary>
        /// Attached property bound from XAML to the view model list; its change callback does all
        /// the wiring and unwiring.
        /// </summary>
        public static readonly DependencyProperty SynchronizedSelectedItemsProperty =
            DependencyProperty.RegisterAttached("SynchronizedSelectedItems", typeof (IList), typeof (MultiSelectorBehaviours), new PropertyMetadata(null, OnSynchronizedSelectedItemsChanged));

        /// <summary>
        /// Private per-element store for the manager, so the shared static Loaded and Unloaded
        /// handlers can find it from the sender.
        /// </summary>
        static readonly DependencyProperty SynchronizationManagerProperty =
            DependencyProperty.RegisterAttached("SynchronizationManager", typeof (SynchronizationManager), typeof (MultiSelectorBehaviours), new PropertyMetadata(null));

        public static IList GetSynchronizedSelectedItems(DependencyObject dependencyObject)
        {
            return (IList) dependencyObject.GetValue(SynchronizedSelectedItemsProperty);
        }

        public static void SetSynchronizedSelectedItems(DependencyObject dependencyObject, IList value)
        {
            dependencyObject.SetValue(SynchronizedSelectedItemsProperty, value);
        }

        static SynchronizationManager GetSynchronizationManager(DependencyObject dependencyObject)
        {
            return ((SynchronizationManager) dependencyObject.GetValue(SynchronizationManagerProperty));
        }

        static void SetSynchronizationManager(DependencyObject dependencyObject, SynchronizationManager value)
        {
            dependencyObject.SetValue(SynchronizationManagerProperty, value);
        }

        static void OnSynchronizedSelectedItemsChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs e)
        {
            var element = dependencyObject as FrameworkElement;

            // Elements that are not FrameworkElements are ignored, since Loaded and Unloaded are
            // needed to drive synchronizing.
            if (null == element)
            {
                return;
            }

            // When a list was set before, its manager is stopped and removed and the handlers are
            // unhooked, so replacing the list never leaves two managers or duplicate handlers on
            // the element.
            if (null != e.OldValue)
            {
                var oldSynchronizationManager = GetSynchronizationManager(dependencyObject);
                if (null != oldSynchronizationManager)
                {
                    oldSynchronizationManager.StopSynchronizing();
                }

                element.Loaded -= HandleElementLoaded;
                element.Unloaded -= HandleElementUnloaded;
                SetSynchronizationManager(dependencyObject, null);

            }

            var newSelectedItems = e.NewValue as IList;
            var newSelector = dependencyObject as Selector;

            // Synchronizing is set up only when the new value is an IList and the element is a
            // Selector; a null value simply leaves the element unwired.
            if (null != newSelectedItems && null != newSelector)
            {
                var synchronizationManager = GetSynchronizationManager(dependencyObject);
                if (null == synchronizationManager)
                {
                    // Throws InvalidOperationException for a Selector that is neither a DataGrid
                    // nor a ListBox.
                    synchronizationManager = SynchronizationManager.GetSynchronizationManager(newSelector, newSelectedItems);
                    SetSynchronizationManager(dependencyObject, synchronizationManager);
                }

                element.Loaded += HandleElementLoaded;
                element.Unloaded += HandleElementUnloaded;
                // If the element has already loaded, its Loaded event has already fired, so
                // synchronizing is started directly here.
                if (element.IsLoaded)
                {
                    synchronizationManager.StartSynchronizingList();
                }
            }
        }

        /// <summary>
        /// Unloading stops synchronizing but keeps the manager, so a later Loaded restarts it with
        /// the same list.
        /// </summary>
        static void HandleElementUnloaded(object sender, RoutedEventArgs e)
        {
            var synchronizationManager = GetSynchronizationManager(sender as DependencyObject);
            if (null != synchronizationManager)
            {
                synchronizationManager.StopSynchronizing();
            }
        }

        static void HandleElementLoaded(object sender, RoutedEventArgs e)
        {
            var synchronizationManager = GetSynchronizationManager(sender as DependencyObject);
            if (null != synchronizationManager)
            {
                synchronizationManager.StartSynchronizingList();
            }
        }

        /// <summary>
        /// Holds the view model list and the active synchronizer; subclasses decide, per control
        /// and selection mode, which synchronizer to build against that list.
        /// </summary>
        abstract class SynchronizationManager
        {
            readonly IList _masterList;
            IListSynchronizer _synchronizer;
            public abstract void StartSynchronizingList();

            protected SynchronizationManager(IList masterList)
            {
                _masterList = masterList;
            }

            public static SynchronizationManager GetSynchronizationManager(Selector selector, IList masterList)
            {
                if (selector as DataGrid != null)
                {
                    return new DataGridSynchronizationManager(selector as DataGrid, masterList);
                }

                if (selector as ListBox != null)
                {
                    return new ListBoxSynchronizationManager(selector as ListBox, masterList);
                }

                throw new InvalidOperationException("Target object has no SelectedItems property to bind.");
            }

            /// <summary>
            /// True while a synchronizer is active, from a Synchronize call until
            /// StopSynchronizing.
            /// </summary>
            public bool IsSynchronizing
            {
                get { return _synchronizer != null; }
            }

            /// <summary>
            /// Does nothing when no synchronizer is active; otherwise stops it and clears the field
            /// so that IsSynchronizing becomes false.
            /// </summary>
            public virtual void StopSynchronizing()
            {
                if (_synchronizer != null)
                {
                    _synchronizer.StopSynchronizing();
                    _synchronizer = null;
                }
            }

            /// <summary>
            /// Each helper builds a new synchronizer over the master list and starts it straight
            /// away, replacing whatever the field held.
            /// </summary>
            protected void SynchronizeUsingTwoListSynchronizer(IList targetList)
            {
                _synchronizer = new TwoListSynchronizer(_masterList, targetList);
                _synchronizer.StartSynchronizing();
            }

            protected void SynchronizeUsingSelectorListSynchronizer(Selector selector)
            {
                _synchronizer = new SelectorListSynchronizer(_masterList, selector);
                _synchronizer.StartSynchronizing();
            }
        }

        class DataGridSynchronizationManager : SynchronizationManager
        {
            readonly DataGrid _dataGrid;
            PropertyChangedObserver _selectionModeChangedObserver;

            public DataGridSynchronizationManager(DataGrid dataGrid, IList masterList)
                : base(masterList)
            {
                _dataGrid = dataGrid;
            }

            /// <summary>
            /// Restarting on a SelectionMode change swaps in the synchronizer kind that fits the
            /// new mode.
            /// </summary>
            void OnSelectionModeChanged(object sender, EventArgs eventArgs)
            {
                if (IsSynchronizing)
                {
                    StopSynchronizing();
                    StartSynchronizingList();
                }
            }

            public override void StartSynchronizingList()
            {
                // Extended selection exposes a SelectedItems list to mirror directly; Single
                // selection goes through the selector itself.
                if (_dataGrid.SelectionMode == DataGridSelectionMode.Extended)
                {
                    SynchronizeUsingTwoListSynchronizer(_dataGrid.SelectedItems);
                }
                else if (_dataGrid.SelectionMode == DataGridSelectionMode.Single)
                {
                    SynchronizeUsingSelectorListSynchronizer(_dataGrid);
                }
                // A fresh observer is created on every start; StopSynchronizing disposes it, so
                // its notifications end together with the synchronizer.
                _selectionModeChangedObserver = new PropertyChangedObserver(_dataGrid, new PropertyPath("SelectionMode"));
                _selectionModeChangedObserver.PropertyChanged += OnSelectionModeChanged;
            }

            public override void StopSynchronizing()
            {
                // Disposing the observer detaches its binding, so no later SelectionMode change
                // restarts synchronizing after this call.
                if (null != _selectionModeChangedObserver)
                {
                    _selectionModeChangedObserver.Dispose();
                }
                base.StopSynchronizing();
            }
        }

        class ListBoxSynchronizationManager : SynchronizationManager
        {
            readonly ListBox _listBox;
            PropertyChangedObserver _selectionModeChangedObserver;

            public ListBoxSynchronizationManager(ListBox listBox, IList masterList)
                : base(masterList)
            {
                _listBox = listBox;
            }

            void OnSelectionModeChanged(object sender, EventArgs eventArgs)
            {
                if (IsSynchronizing)
                {
                    StopSynchronizing();
                    StartSynchronizingList();
                }
            }

            public override void StartSynchronizingList()
            {
                // ListBox offers Multiple as well as Extended; both keep a SelectedItems list and
                // are mirrored the same way.
                if (_listBox.SelectionMode == SelectionMode.Extended || _listBox.SelectionMode == SelectionMode.Multiple)
                {
                    SynchronizeUsingTwoListSynchronizer(_listBox.SelectedItems);
                }
                else if (_listBox.SelectionMode == SelectionMode.Single)
                {
                    SynchronizeUsingSelectorListSynchronizer(_listBox);
                }
                _selectionModeChangedObserver = new PropertyChangedObserver(_listBox, new PropertyPath("SelectionMode"));
                _selectionModeChangedObserver.PropertyChanged += OnSelectionModeChanged;
            }

            public override void StopSynchronizing()
            {
                // As in the DataGrid manager, the observer is disposed first and then the base
                // synchronizer is stopped.
                if (null != _selectionModeChangedObserver)
                {
                    _selectionModeChangedObserver.Dispose();
                }

                base.StopSynchronizing();
            }
        }
    }
}
