/*
 * Builds the application's one NHibernate session factory on first use and gets the SQL Server
 * Compact database file ready before it. The first call to GetSessionFactory runs
 * CreateSessionFactory once, even with concurrent callers. That method configures NHibernate and
 * then, in order, makes sure the database file exists, upgrades an older SQL CE file format and
 * brings the schema up to date. Only after those steps does it build the factory. One lazily
 * created DatabaseChangedListener is attached to the configuration and handed to every caller of
 * the property.
 */
using IxleLia.Data;
using IxleLia.Data.NHibernate;
using NHibernate;
using NHibernate.Cfg;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;
using System.Threading;
using FileMode = System.IO.FileMode;
using FileStream = System.IO.FileStream;
using SeekOrigin = System.IO.SeekOrigin;
using Settings = IxleLia.Properties.Settings;

namespace IxleLia.Services
{
    public class DatabaseManager
    {
        /// <summary>
        /// ExecutionAndPublication makes concurrent first callers wait for a single run of
        /// CreateSessionFactory; if that run throws, Lazy keeps the exception and each later Value
        /// call rethrows it.
        /// </summary>
        public static volatile Lazy<ISessionFactory> _sessionFactory = new Lazy<ISessionFactory>(CreateSessionFactory, LazyThreadSafetyMode.ExecutionAndPublication);



        private static void EnsureDatabaseExists(Configuration configuration)
        {
            // The check result is saved to settings before any file work, so the copy below
            // happens only when migration is needed and the user's migrate setting is also on.
            Settings.Default.PromptForMigration = StartupMigrationService.IsMigrationNecessary();
            Settings.Default.Save();

            ApplicationPaths.EnsureDataDirectoryExists();
            if (Settings.Default.PromptForMigration && Settings.Default.MigrateFromPreviousLanravanDB)
            {
                StartupMigrationService.CopyPreviousLANRAVANDatabase();
            }

            // Only a missing file leads to creation; an existing file, including one just copied
            // from the previous database, is kept and left to the upgrade steps.
            if (!File.Exists(ApplicationPaths.LANRAVANDatabaseLocation))
            {
                //create db file, then create tables, the seed
                File.WriteAllBytes(ApplicationPaths.LANRAVANDatabaseLocation, new byte[0]);
                configuration.CreateDatabase();

                SeedDatabase();

                Tracing.TraceInformation("Database Re-Created at" + ApplicationPaths.LANRAVANDatabaseLocation);
            }
        }

        private static void SeedDatabase()
        {
            using (DbConnection connection = new SqlCeDatabaseConnectionProvider().GetExclusiveModeConnection())
            {
                connection.Open();
                DatabaseSeeder.SeedAll(connection);
            }

        }

        public static ISessionFactory GetSessionFactory()
        {
            return _sessionFactory.Value;
        }

        private static ISessionFactory CreateSessionFactory()
        {
            var configuration = new SessionFactoryBuilder(ApplicationPaths.ConfigurationCacheFile)
                    .CreateConfiguration()
                    .SetInterceptor(new QueryInterceptor())
                    .SetConnectionString(ApplicationPaths.LANRAVANDatabaseLocation)
                    .AttachDatabaseChangedListener(DatabaseChangedListener);

            // The order matters: the file must exist before its header can be read, and its engine
            // format is upgraded before the schema upgrader connects to it.
            EnsureDatabaseExists(configuration);
            EnsureSqlCeVersionIsLastVersion(ApplicationPaths.LANRAVANDatabaseLocation);
            EnsureDatabaseSchemaVersionIsCorrect();

            return configuration.BuildSessionFactory();
        }

        private static void EnsureSqlCeVersionIsLastVersion(string filename)
        {
            try
            {
                var version = DetermineVersion(filename);

                if (version == SQLCEVersion.SQLCE20)
                {
                    throw new ApplicationException("Unable to upgrade from 2.0 to 4.0");
                }

                // The enum values compare in declaration order, so 3.0 and 3.5 files are upgraded
                // in place while 4.0 files are left as they are.
                if (version < SQLCEVersion.SQLCE40)
                {
                    using (var sqlEngine = new SqlCeEngine(ApplicationPaths.SQLCEConnectionString))
                    {
                        sqlEngine.Upgrade();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure here, such as a header value missing from the table, is only traced,
                // and startup goes on to the schema check.
                Tracing.TraceHandledError("Could not determine version or upgrade the DB Engine", ex);
            }
        }

        private enum SQLCEVersion
        {
            SQLCE20, SQLCE30, SQLCE35, SQLCE40
        }

        /// <summary>
        /// Lazy's default mode is thread-safe, so every caller gets the same listener instance.
        /// </summary>
        private static readonly Lazy<DatabaseChangedListener> _databaseChangedListener = new Lazy<DatabaseChangedListener>(() => new DatabaseChangedListener());


        public static DatabaseChangedListener DatabaseChangedListener
        {
            get { return _databaseChangedListener.Value; }
        }

        public static void EnsureDatabaseSchemaVersionIsCorrect()
        {
            var databaseUpgrader = new DatabaseUpgrader(new SqlCeDatabaseConnectionProvider());
            databaseUpgrader.EnsureSchemaIsUpToDate(ApplicationPaths.SQLCEConnectionString);
        }

        /// <summary>
        /// Reads the little-endian four-byte integer at byte offset 16 (0x10) of the file and looks
        /// it up in the table; a value not in the table throws.
        /// </summary>
        private static SQLCEVersion DetermineVersion(string filename)
        {
            Dictionary<Int32, SQLCEVersion> versionMapping = new Dictionary<Int32, SQLCEVersion>() 
                                                                         {
                                                                           { 1935762017, SQLCEVersion.SQLCE20},
                                                                           { 3004180, SQLCEVersion.SQLCE30 },
                                                                           { 3505053, SQLCEVersion.SQLCE35 },
                                                                           { 4000000, SQLCEVersion.SQLCE40 }
                                                                         };
            int version = 0;
            // FileMode.Open needs the file to exist, which EnsureDatabaseExists has already made
            // sure of.
            using (FileStream fs = new FileStream(filename, FileMode.Open))
            {
                fs.Seek(0x10, SeekOrigin.Begin);

                using (BinaryReader binRead = new BinaryReader(fs))
                {
                    version = binRead.ReadInt32();
                }
            }

            if (versionMapping.ContainsKey(version))
            {
                return versionMapping[version];
            }
            else
            {
                throw new ApplicationException("Unable to determine database file version");
            }
        }
    }
}
