/*
 * Produces an NHibernate configuration for SQLite with fluent mappings, reusing a serialized copy
 * from a cache file when it can. CreateConfiguration tries the cache first. It rebuilds when the
 * cache is missing, empty or unreadable, or when it is stamped with another assembly version. It
 * then writes the rebuilt configuration back to the cache file.
 */
using System.IO;
using System.Reflection;

using FluentNHibernate.Cfg;
using FluentNHibernate.Cfg.Db;

using NHibernate;
using NHibernate.Bytecode;
using NHibernate.Cfg;
using NHibernate.Driver;
using NHibernate.Tool.hbm2ddl;

namespace IxleLia.Data
{
    public class SessionFactoryBuilder
    {
        private readonly string _cacheFileName;

        public SessionFactoryBuilder() : this(string.Empty)
        {
        }

        public SessionFactoryBuilder(string cacheFileName)
        {
            _cacheFileName = cacheFileName;
        }

        public Configuration CreateConfiguration()
        {
            Configuration cfg = null;

            // A zero-length file is skipped, and any exception while reading is treated as a cache
            // miss that leads to a rebuild.
            if (File.Exists(_cacheFileName) && new FileInfo(_cacheFileName).Length > 0)
            {
                try
                {
                    cfg = ReadConfigurationFromCache();
                }
                catch
                {
                    cfg = null;
                }
            }

            if (cfg == null)
            {
                cfg = CreateConfigurationFromScratch();

                if (!string.IsNullOrWhiteSpace(_cacheFileName))
                {
                    var serializer = new ConfigurationFileSerializer();
                    // Only IOException is ignored when writing the cache, which leaves the
                    // returned configuration usable; other exceptions from the export propagate.
                    try
                    {
                        serializer.Export(cfg, _cacheFileName);
                    }
                    catch (IOException)
                    {
                    }
                }
            }

            return cfg;
        }

        private Configuration ReadConfigurationFromCache()
        {
            var serializer = new ConfigurationFileSerializer();
            var cfg = serializer.Import(_cacheFileName);
            var version = cfg.GetProperty("LANRAVAN.Version");
            if (string.IsNullOrWhiteSpace(version))
            {
                return null;
            }
            if (!version.Equals(GetCurrentAssemblyVersion()))
            {
                return null;
            }

            return cfg;
        }

        private static string GetCurrentAssemblyVersion()
        {
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }

        private Configuration CreateConfigurationFromScratch()
        {
            var cfg = new Configuration();
            // ReadConfigurationFromCache later compares against the version stamp set here.
            cfg.SetProperty("LANRAVAN.Version", GetCurrentAssemblyVersion());


            cfg.Proxy(p => p.ProxyFactoryFactory<DefaultProxyFactoryFactory>())
                .DataBaseIntegration(db =>
                {
                    db.Dialect<global::NHibernate.Dialect.SQLiteDialect>();
                    db.Driver<SQLite20Driver>();
                });
            AddMappingConfiguration(cfg);
            return cfg;
        }

        private void AddMappingConfiguration(Configuration cfg)
        {
            // Fluent mappings from the assembly containing Song are added onto the same cfg
            // instance, so the built result can be discarded.
            Fluently.Configure(cfg)
                .Mappings(m => m.FluentMappings.AddFromAssemblyOf<Song>())
                .BuildConfiguration();
        }
    }
}
