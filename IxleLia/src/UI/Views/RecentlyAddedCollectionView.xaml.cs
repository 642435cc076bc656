using JetBrains.Annotations;
using System.Windows;
using System.Windows.Controls;

namespace IxleLia.UI.Views
{
    /// <summary>
    ///   Interaction logic for RecentlyAddedCollectionView.xaml
    /// </summary>
    [UsedImplicitly]
    public partial class RecentlyAddedCollectionView : UserControl
    {
        /// <summary>
        /// The SongsCount border is created by InitializeComponent from the XAML, so it exists only
        /// after this call.
        /// </summary>
        public RecentlyAddedCollectionView()
        {
            InitializeComponent();
        }
    }
}
