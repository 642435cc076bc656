/*
 * Code-behind of the library sidebar: after the XAML loads, it attaches drag and drop handlers to
 * Tree, and both handlers share one resolved collection manager.
 */
using System.Windows.Controls;
using Autofac;
using IxleLia.Framework;
using IxleLia.Framework.UI.DragDrop;
using IxleLia.Services;

namespace IxleLia.UI.Views
{
    /// <summary>
    /// The library sidebar of the Analyze and Edit Tags pages.
    /// </summary>
    public partial class MusicLibraryListView : UserControl
    {
        public MusicLibraryListView()
        {
            // This must run first, because it creates Tree.
            InitializeComponent();
            var manager = ContainerProvider.Container.Resolve<ICollectionManager>();
            DragDrop.SetDragHandler(Tree, new CollectionListViewDragHandler(manager));
            DragDrop.SetDropHandler(Tree, new CollectionListViewDropHandler(manager, ContainerProvider.Container.Resolve<Messenger>()));
        }
    }
}
