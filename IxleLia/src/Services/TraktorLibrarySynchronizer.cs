using IxleLia.Audio.Traktor;
using IxleLia.CLR;
using IxleLia.Data;
using IxleLia.Services.ProgressReporting;
using NHibernate;
using System;
using System.Collections.Generic;

namespace IxleLia.Services
{
    public class TraktorLibrarySynchronizer : ThirdPartyLibrarySynchronizer, IService
    {

        /// <summary>
        /// All collaborators go straight to the base synchronizer; this type only supplies the
        /// library type and its system playlist names.
        /// </summary>
        public TraktorLibrarySynchronizer(
           ICollectionManager collectionManager
           , ISongManager songManager
           , Lazy<ISessionFactory> sessionFactory
           , Framework.Messenger messenger
           , IImportThirdPartySongsQueueService importThirdPartySongsQueueService
           , TraktorLibraryService traktorLibraryService
           , TraktorSynchronizeProgressReporter progressReporter) : base(collectionManager, songManager, sessionFactory, messenger, importThirdPartySongsQueueService, traktorLibraryService, progressReporter)
        {
        }

        public override LibraryTypes LibraryType => LibraryTypes.Traktor;
        /// <summary>
        /// These playlist names belong to the program itself and are skipped during
        /// synchronization.
        /// </summary>
        public override IEnumerable<string> SystemPlayListNames => new List<string>() { "_LOOPS", "_RECORDINGS" };
    }
}
