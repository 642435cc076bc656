/*
 * Binds the shared third-party library synchronization to the iTunes library: the constructor
 * hands its dependencies, among them the iTunes library service and the iTunes progress reporter,
 * to ThirdPartyLibrarySynchronizer, and LibraryType names the library served.
 */
using System;
using IxleLia.Audio.ITunes;
using IxleLia.Data;
using IxleLia.Services.ProgressReporting;
using NHibernate;

namespace IxleLia.Services
{
    public class ITunesLibrarySynchronizer : ThirdPartyLibrarySynchronizer, IService
    {
        public ITunesLibrarySynchronizer(
           ICollectionManager collectionManager
           , ISongManager songManager
           , Lazy<ISessionFactory> sessionFactory
           , Framework.Messenger messenger
           , IImportThirdPartySongsQueueService importThirdPartySongsQueueService
           , ITunesLibraryService iTunesLibraryService
           , ITunesSynchronizeProgressReporter progressReporter) : base(collectionManager, songManager, sessionFactory, messenger, importThirdPartySongsQueueService, iTunesLibraryService, progressReporter)
        {
        }

        /// <summary>
        /// Reports iTunes as the library this instance handles.
        /// </summary>
        public override LibraryTypes LibraryType => LibraryTypes.ITunes;
    }
}
