using IxleLia.Framework.UI;
using IxleLia.Projections;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels
{
    /// <summary>
    /// Base for collections that the user cannot edit; everything else comes from
    /// CollectionViewModel.
    /// </summary>
    internal class ReadOnlyCollectionViewModel : CollectionViewModel
    {
        public ReadOnlyCollectionViewModel(CollectionInfo collectionInfo, ICollectionManager collectionManager, ScopedMessenger localMessenger) : base(collectionInfo, collectionManager, localMessenger)
        {
        }

        public override bool IsEditable => false;
    }
}
