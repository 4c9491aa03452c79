/*
 * Creates NHibernate sessions from session factories that it caches per connection key and evicts
 * after a period without use. A factory is built from a Configuration assembled for the
 * connection's database vendor: driver, dialect, mapping resources, auxiliary schema object and
 * audit listeners. A lock serializes creating factories, refreshing their access time and evicting
 * them. EnableMultiTenantSupport changes both how factories are keyed and how they are configured,
 * so it has to be called before any factory is created.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ContentManager.DataModel;
using ZALVATRO.CmCpWebShared;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Cfg.Loquacious;
using NHibernate.Driver;
using NHibernate.Event;
using NHibernate.MultiTenancy;
using ContentManager.Services.Properties;

namespace ContentManager.Services.DataAccess
{
	public static class NHibernateSessionManager
	{
	    /// <summary>
	    /// A value type: a copy taken from the dictionary must be written back for a change to
	    /// AccessedTime to stick.
	    /// </summary>
	    struct SessionFactoryInfo
	    {
	        public ISessionFactory Factory;
	        public Configuration Cfg;
	        public DateTime AccessedTime;
	    }

        private static readonly Dictionary<string, SessionFactoryInfo> _sessionFactories = new Dictionary<string, SessionFactoryInfo>();
	    /// <summary>
	    /// Idle time, in minutes, after which CheckTimeout disposes a cached factory.
	    /// </summary>
	    private static int _sessionTimeout = 5;
	    private static Timer _stateTimer = null;
	    /// <summary>
	    /// One listener instance is registered on every configuration, so session data set here
	    /// applies whichever factory opened the session.
	    /// </summary>
	    private static readonly AuditUpdateListener _listener = new AuditUpdateListener();

        public static ISession NewSession(ConnectionInfo ci)
	    {
            Logging.Logger.Debug($"Creating new DB session : {ci}");
			ISession sessionObj;
			try
            {
	            SessionFactoryInfo sfi = GetSessionFactoryInfo(ci);

                // Without a tenant id a plain session opens on the factory's configured
                // connection. With one, NHibernateTenantConfiguration supplies the connection
                // string through NHibernateMultiTenantProvider.
                if (string.IsNullOrEmpty(ci.TenantId))
                {
                    sessionObj = sfi.Factory.OpenSession();
                }
                else
                {
                    sessionObj = sfi.Factory.WithOptions().Tenant(new NHibernateTenantConfiguration(ci)).OpenSession();
                }

                // With Commit mode, changes are flushed only when a transaction commits, not
                // before queries.
                sessionObj.FlushMode = FlushMode.Commit;
            }
			catch (Exception ex)
            {
				// Raised when there is an error interacting with the DB such as invalid credentials, DB not found or unavailable.
				Logging.Logger.Warn("Could not create NHibernate session for \"" + ci + "\".", ex);
				// Any failure, whether building the factory or opening the session, reaches
				// callers as ConnectionUnavailableException with the original exception as the
				// inner exception.
				throw new ConnectionUnavailableException(ci, ex);
			}
			return sessionObj;
		}

        public static Configuration GetNHibernateConfiguration(ConnectionInfo ci)
        {
            return GetSessionFactoryInfo(ci).Cfg;
        }

        public static void RemoveSessionData(Guid sessionId)
        {
            _listener.RemoveSessionData(sessionId);
        }

        public static void SetSessionData(Guid sessionId, User user, bool diagnosticAuditLogging)
        {
            _listener.SetSessionData(sessionId, user, diagnosticAuditLogging);
        }

        /// <summary>
        /// timer is the Timer's due time and period in milliseconds; timeout is the idle limit in
        /// minutes. Calling this again replaces the previous timer.
        /// </summary>
        public static void EnableSessionTimeout(int timer, int timeout)
        {
            if (_stateTimer != null)
            {
                _stateTimer.Dispose();
            }
            _stateTimer = new Timer(CheckTimeout, null, timer, timer);
            _sessionTimeout = timeout;
        }

        /// <summary>
        /// Read when keys are built and configurations assembled. Factories created before this
        /// flag is set keep their single-tenant settings.
        /// </summary>
        static bool _isMultiTenantSupportEnabled = false;
        public static void EnableMultiTenantSupport()
        {
            _isMultiTenantSupportEnabled = true;
        }

        static readonly object _sessionFactoryLock = new object();
	    /// <summary>
	    /// Runs on a thread-pool thread from the Timer, so it takes the same lock as
	    /// GetSessionFactoryInfo.
	    /// </summary>
	    static void CheckTimeout(object state)
	    {
	        lock(_sessionFactoryLock)
	        {
                Logging.Logger.Debug($"CheckTimeout: count now {_sessionFactories.Count}, time={DateTime.Now}.");
                foreach (var key in _sessionFactories.Keys.ToList()) // NOTE .ToList() needed to not modify collection being iterated.
                {
                    SessionFactoryInfo info = _sessionFactories[key];
                    // Example: with a 5-minute timeout, a factory last used at 10:00 UTC is
                    // disposed on the first check after 10:05 UTC.
                    if (DateTime.UtcNow > info.AccessedTime.AddMinutes(_sessionTimeout))
                    {
                        info.Factory.Dispose();
                        _sessionFactories.Remove(key);
                        Logging.Logger.Debug($"CheckTimeout: Disposing session factory for {key}, lastUsed={info.AccessedTime}.");
                    }
                }
                Logging.Logger.Info($"Cleaned up session factories, count is now {_sessionFactories.Count}.");
            }
	    }

	    /// <summary>
	    /// Returns the cached factory for the connection's key and refreshes its access time, or
	    /// builds and caches a new one.
	    /// </summary>
	    static SessionFactoryInfo GetSessionFactoryInfo(ConnectionInfo ci)
	    {
	        string key = SessionKey(ci);
	        SessionFactoryInfo info;

	        lock(_sessionFactoryLock)
	        {
	            if (!_sessionFactories.TryGetValue(key, out info))
	            {
	                // The factory is built while the lock is held, so other callers wait until
	                // BuildSessionFactory finishes and two factories are never built for one key.
	                info = CreateSessionFactory(ci);
	                _sessionFactories[key] = info;
                    Logging.Logger.Info($"GetSessionFactory: Creating new DB session factory for {ci} with key {key}. Count is now {_sessionFactories.Count}.");
	            }
	            else
	            {
	                // Refreshing the access time on every lookup is what keeps a factory in use
	                // from being evicted.
	                info.AccessedTime = DateTime.UtcNow;
	                _sessionFactories[key] = info;
	            }
	        }

	        return info;
	    }

        static SessionFactoryInfo CreateSessionFactory(ConnectionInfo ci)
        {
            SessionFactoryInfo sfi = new SessionFactoryInfo();
	        sfi.Cfg = ConnectionTo(ci);
	        sfi.AccessedTime = DateTime.UtcNow;
            sfi.Factory = sfi.Cfg.BuildSessionFactory();
	        return sfi;
	    }

        class VendorInfo
        {
            public string DriverClass = string.Empty;
            public string DialectName = string.Empty;
            public VendorInfo(string driver, string dialect)
            {
                DriverClass = driver;
                DialectName = dialect;
            }
        }

        /// <summary>
        /// Maps each supported vendor to its NHibernate driver and dialect names. It is filled once
        /// in the static constructor.
        /// </summary>
        static readonly Dictionary<Vendor, VendorInfo> VendorSettings = new Dictionary<Vendor, VendorInfo>();
        static NHibernateSessionManager()
        {
            VendorSettings.Add(Vendor.Access, new VendorInfo("NHibernate.JetDriver.JetDriver, NHibernate.JetDriver", "NHibernate.JetDriver.JetDialect, NHibernate.JetDriver"));

            var drivername = "NHibernate.Driver.MicrosoftDataSqlClientDriver";
            VendorSettings.Add(Vendor.MsSql, new VendorInfo(drivername, "NHibernate.Dialect.MsSql2005Dialect"));

            drivername = "NHibernate.Driver.MySqlConnector.MySqlConnectorDriver, NHibernate.Driver.MySqlConnector";
            VendorSettings.Add(Vendor.MySql, new VendorInfo(drivername, "NHibernate.Dialect.MySQL8Dialect"));

            // The plain PostgreSQLDialect has no column type for Guid, the entities' id: PostgreSQL83Dialect adds uuid.
            VendorSettings.Add(Vendor.PostgreSql, new VendorInfo("NHibernate.Driver.NpgsqlDriver", "NHibernate.Dialect.PostgreSQL83Dialect"));
        }

		// NHibernate CFG does not have an option to dispose of itself.
		// SetProperty can be called multiple times as needed.
		// AddAssembly can be called multiple times to map additional entity classes.
		static Configuration ConnectionTo(ConnectionInfo ci)
		{
            Configuration cfg = new Configuration()
		        .SetProperty("connection.provider", "NHibernate.Connection.DriverConnectionProvider");

            // Set driver and dialect based on the vendor
            var vendor = ci.Vendor;
            // A vendor that the static constructor did not add throws KeyNotFoundException here.
            VendorInfo info = VendorSettings[vendor];
            cfg.SetProperty("connection.driver_class", info.DriverClass);
            cfg.SetProperty("dialect", info.DialectName);

            string connection = ci.ConnectionString;

            // Workaround for 3.1
            if (Vendor.MsSql.Equals(vendor) && !connection.Contains("MultipleActiveResultSets"))
            {
                // The setting is only appended when the connection string does not mention it
                // already.
                connection += "; MultipleActiveResultSets=True;";
            }

		    cfg.SetProperty("connection.connection_string", connection);

            // Database-per-tenant strategy: the factory gets each session's connection string from
            // the tenant configuration.
            if (_isMultiTenantSupportEnabled)
            {
                cfg.DataBaseIntegration(x =>
                {
                    x.MultiTenancy = MultiTenancyStrategy.Database;
                    x.MultiTenancyConnectionProvider<NHibernateMultiTenantProvider>();
                });
            }

            //
            // MySQL specific changes to allow some column types to operate
            // with versions earlier than 5.6.4. This mostly relates to use
            // of datetime for date and timemstamp types.
            //
            if (vendor == Vendor.MySql)
            {
                // MySQL gets its own mapping resource. Every other vendor uses the shared mapping.
                cfg.AddXmlString(Resources.zalvatro_mysql_hbm);
            }
            else
            {
                cfg.AddXmlString(Resources.zalvatro_hbm);
            }

            cfg.AddXmlString(Resources.zalvatro_queries_hbm);

            // The schema's metadata row, written when the schema is created. SQL Server's insert
            // names getdate(); the MySQL one is plain SQL that PostgreSQL runs too.
            cfg.AddAuxiliaryDatabaseObject(Vendor.MsSql.Equals(vendor)
                ? new NHibernateAuxSqlServerDatabaseObject()
                : (NHibernateAuxiliaryDatabaseObject)new NHibernateAuxMySqlDatabaseObject());

		    var auditListener = new AuditUpdateListener();
		    // The shared _listener is registered for post-update, post-insert and pre-delete
		    // events.
		    cfg.SetListener(ListenerType.PostUpdate, _listener);
		    cfg.SetListener(ListenerType.PostInsert, _listener);
		    cfg.SetListener(ListenerType.PreDelete, _listener);

            return cfg;
		}

        static string SessionKey(ConnectionInfo ci)
        {
            if (!_isMultiTenantSupportEnabled)
            {
                // In single-tenant mode each distinct database path gets its own factory.
                return ConnectionInfo.DatabaseDisplayConnectionString(ci.Path);
            }

            // In multi-tenant mode all connections of one vendor share a factory, and the tenant's
            // connection string is supplied when a session opens.
            return ci.Vendor.ToString();
        }

    }

    /// <summary>
    /// Carries the ConnectionInfo of a session opened with a tenant id, so that the connection
    /// provider can read its connection string.
    /// </summary>
    public class NHibernateTenantConfiguration : TenantConfiguration
    {
        private readonly ConnectionInfo _connectionInfo;

        public NHibernateTenantConfiguration(ConnectionInfo ci) : base(ci.TenantId)
        {
            _connectionInfo = ci;
        }

        public string GetConnectionString()
        {
            return _connectionInfo.ConnectionString;
        }
    }
}
