/*
 * Binds the shared third-party library synchronization to the Serato library: the constructor
 * hands its dependencies, among them the Serato library service and the Serato progress reporter,
 * to ThirdPartyLibrarySynchronizer, and LibraryType names the library served.
 */
using System;
using IxleLia.Audio.Serato;
using IxleLia.Data;
using IxleLia.Services.ProgressReporting;
using NHibernate;

namespace IxleLia.Services
{
    public class SeratoLibrarySynchronizer : ThirdPartyLibrarySynchronizer, IService
    {
        public SeratoLibrarySynchronizer(
           ICollectionManager collectionManager
           , ISongManager songManager
           , Lazy<ISessionFactory> sessionFactory
           , Framework.Messenger messenger
           , IImportThirdPartySongsQueueService importThirdPartySongsQueueService
           , SeratoLibraryService seratoLibraryService
           , SeratoSynchronizeProgressReporter progressReporter) : base(collectionManager, songManager, sessionFactory, messenger, importThirdPartySongsQueueService, seratoLibraryService, progressReporter)
        {
        }

        /// <summary>
        /// Reports Serato as the library this instance handles.
        /// </summary>
        public override LibraryTypes LibraryType => LibraryTypes.Serato;
    }
}
