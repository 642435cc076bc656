/*
 * Code-behind for the results list. When loaded, it asks the view model held in DataContext to
 * refresh column visibility and header text. When unloaded, it disposes and empties every
 * disposable held in _subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using DirectShowLib;
using IxleLia.UI.ViewModels;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// Interaction logic for SearchResultsView.xaml
    /// </summary>
    public partial class SearchResultsView : UserControl
    {
        private readonly List<IDisposable> _subscriptions = new List<IDisposable>();

        public SearchResultsView()
        {
            InitializeComponent();
            Loaded += SearchResultsView_Loaded;
            Unloaded += SearchResultsView_Unloaded;
        }

        private SearchResultsViewModel ViewModel
        {
            // Returns null if DataContext is not a SearchResultsViewModel. The Loaded handler
            // dereferences it, so DataContext must be set before the view loads.
            get { return DataContext as SearchResultsViewModel; }
        }

        private void SearchResultsView_Loaded(object sender, RoutedEventArgs e)
        {
            ViewModel.RefreshColumnVisibility();
            ViewModel.RefreshColumnHeaderText();
        }

        private void SearchResultsView_Unloaded(object sender, RoutedEventArgs e)
        {
            foreach (var subscription in _subscriptions)
            {
                subscription.Dispose();
            }
            _subscriptions.Clear();
        }
    }
}
