/*
 * Opens the application's SQLite database through NHibernate. The first call to GetSessionFactory
 * runs CreateSessionFactory once, and every later call returns that same factory.
 * CreateSessionFactory creates and seeds the database file if it is missing, then passes the
 * connection provider to the migrator. It then builds the configuration with a logging
 * interceptor, the provider's connection string and the change listener.
 */
using IxleLia.Data.Database.Updates;
using NHibernate;
using System;
using System.Data.SQLite;
using System.IO;
using System.Threading;
using IxleLia.Data.NHibernate;
using NHibernate.Cfg;

namespace IxleLia.Data.Database
{
    public class DatabaseManager
    {
        private readonly string _applicationVersion;
        private readonly SqliteConnectionProvider _databaseConnectionProvider;

        private volatile Lazy<ISessionFactory> _sessionFactory;
        private readonly Lazy<DatabaseChangedListener> _databaseChangedListener;

        public DatabaseManager(string applicationVersion)
        {
            _applicationVersion = applicationVersion;
            _databaseConnectionProvider = new SqliteConnectionProvider();
            // ExecutionAndPublication lets only one thread run the build when several ask at once.
            // If the build throws, the Lazy keeps that exception and rethrows it on every later
            // call.
            _sessionFactory = new Lazy<ISessionFactory>(CreateSessionFactory, LazyThreadSafetyMode.ExecutionAndPublication);
            _databaseChangedListener = new Lazy<DatabaseChangedListener>(() => new DatabaseChangedListener());
        }

        public DatabaseChangedListener DatabaseChangedListener => _databaseChangedListener.Value;

        public ISessionFactory GetSessionFactory()
        {
            return _sessionFactory.Value;
        }

        ISessionFactory CreateSessionFactory()
        {
            // The data folder must exist before the configuration cache can be written into it.
            EnsureDatabaseExists();
            // This also runs for a database that was just created and seeded.
            EnsureDatabaseSchemaVersionIsCorrect();

            var sessionFactoryBuilder = new SessionFactoryBuilder(ApplicationPaths.ConfigurationCacheFile);

            var configuration = sessionFactoryBuilder.CreateConfiguration()
                .SetInterceptor(new LoggingQueryInterceptor(_applicationVersion))
                .SetConnectionString(_databaseConnectionProvider.ConnectionString)
                .AttachDatabaseChangedListener(DatabaseChangedListener);

            return configuration.BuildSessionFactory();
        }

        void EnsureDatabaseExists()
        {
            ApplicationPaths.EnsureDataDirectoryExists();

            // An existing file is left untouched, so schema creation and seeding happen only for a
            // missing file.
            if (File.Exists(ApplicationPaths.LANRAVANDatabaseLocation))
                return;

            using (var connection = new SqliteConnectionProvider().CreateConnection())
            {
                connection.Open();
                // The schema is created before the seed data is written, both on this one open
                // connection.
                SchemaInitialization.Execute(connection);
                DatabaseSeeder.SeedAll(connection);
            }
        }

        void EnsureDatabaseSchemaVersionIsCorrect()
        {
            var databaseMigrator = new DatabaseMigrator(_databaseConnectionProvider);
            databaseMigrator.EnsureSchemaIsUpToDate();
        }
    }
}
