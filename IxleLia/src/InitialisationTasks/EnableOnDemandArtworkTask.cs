/*
 * Lets queued files load their artwork from the database when it is first shown.
 */
using System;
using IxleLia.Domain;
using NHibernate;

namespace IxleLia.InitialisationTasks
{
    internal class EnableOnDemandArtworkTask : IInitialisationTask
    {
        private readonly Lazy<ISessionFactory> _sessionFactory;

        public EnableOnDemandArtworkTask(Lazy<ISessionFactory> sessionFactory)
        {
            _sessionFactory = sessionFactory;
        }

        public bool DoTask()
        {
            QueuedFile.EnableOnDemandArtwork(_sessionFactory);
            return true;
        }
    }
}
