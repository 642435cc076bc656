/*
 * Creates, seeds or upgrades the song database before any window opens, so that a database the
 * program cannot use stops the start with a message instead of failing in the first query.
 */
using System;
using IxleLia.Data;
using IxleLia.Services;
using NHibernate;

namespace IxleLia.InitialisationTasks
{
    internal class DatabaseInitialisationTask : IInitialisationTask
    {
        private readonly Lazy<ISessionFactory> _sessionFactory;
        private readonly Lazy<IDialogService> _dialogService;

        public DatabaseInitialisationTask(Lazy<ISessionFactory> sessionFactory, Lazy<IDialogService> dialogService)
        {
            _sessionFactory = sessionFactory;
            _dialogService = dialogService;
        }

        public bool DoTask()
        {
            try
            {
                return _sessionFactory.Value != null;
            }
            catch (DatabaseMigrationException exception)
            {
                // Its message is written for the user.
                Tracing.TraceHandledError(Tracing.EventCodes.Generic, exception);
                _dialogService.Value.ShowErrorMessage(exception.Message);
                return false;
            }
        }
    }
}
