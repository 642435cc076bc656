/*
 * The program's own library: every song added, the recently added songs, and the user's
 * collections.
 */
using System;
using System.Collections.Generic;
using IxleLia.Data;
using IxleLia.Framework;
using IxleLia.Framework.UI;
using IxleLia.Projections;
using IxleLia.Services;

namespace IxleLia.UI.ViewModels.MusicLibraries
{
    internal class IxleLiaLibraryViewModel : EditableMusicLibraryViewModel
    {
        /// <summary>
        /// Recently Added is a rule, not a stored collection; this id only tells it apart from the
        /// stored ones when it is selected.
        /// </summary>
        public static readonly Guid RecentlyAddedCollectionId = new Guid("5d0c2a52-0d3c-4d7e-9a3e-2f0b1c6e8a11");

        private readonly RecentlyAddedCollectionViewModel _recentlyAdded;

        public IxleLiaLibraryViewModel(ICollectionManager collectionManager, ScopedMessenger localMessenger, Messenger messenger, IDialogService dialogService,
            IExportService exportService)
            : base(LibraryTypes.IxleLia, "Library", collectionManager, localMessenger, messenger, dialogService, exportService)
        {
            _recentlyAdded = new RecentlyAddedCollectionViewModel(
                new CollectionInfo { Id = RecentlyAddedCollectionId, Name = "Recently Added", LibraryType = LibraryTypes.IxleLia, Sequence = -1 },
                collectionManager, localMessenger, messenger);
        }

        protected override IEnumerable<CollectionViewModel> CreateFixedCollections()
        {
            yield return _recentlyAdded;
        }
    }
}
