/*
 * Adds fluent helpers to an NHibernate Configuration. One sets the connection string through the
 * database integration settings. The other registers a single database-changed listener for
 * post-update, post-insert and post-delete events. Both return the configuration so the calls can
 * be chained.
 */
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;
using NHibernate.Event;

namespace IxleLia.Data.NHibernate
{
	public static class ConfigurationExtensions
	{
		public static Configuration SetConnectionString(this Configuration configuration, string connectionString)
		{
			return configuration.DataBaseIntegration(db =>
			{
				db.ConnectionString = connectionString;
			});
		}
		
		public static Configuration AttachDatabaseChangedListener(this Configuration configuration, Database.DatabaseChangedListener listener)
		{
			// Each event list is replaced outright, not appended to. Listeners registered earlier
			// for these three events are dropped, so this call must come after any others that
			// touch them.
			configuration.EventListeners.PostUpdateEventListeners = new IPostUpdateEventListener[] { listener };
			configuration.EventListeners.PostInsertEventListeners = new IPostInsertEventListener[] { listener };
			configuration.EventListeners.PostDeleteEventListeners = new IPostDeleteEventListener[] { listener };

			return configuration;
		}
	}
}
