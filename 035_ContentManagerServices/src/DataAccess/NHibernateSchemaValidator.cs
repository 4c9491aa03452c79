/*
 * Tells whether a database already holds the application schema by checking for a table named
 * schemametadata through NHibernate's schema tooling. It uses the same configuration the session
 * manager builds for the connection.
 */
using System.Data;
using System.Data.Common;
using ZalvaTro.Base;
using NHibernate;
using NHibernate.Cfg;
using NHibernate.Driver;
using NHibernate.Dialect;
using System.Collections.Generic;
using NHibernate.Tool.hbm2ddl;
using NHibernate.Util;
using ZALVATRO.CmCpWebShared;

namespace ContentManager.Services.DataAccess
{
    public class NHibernateSchemaValidator
    {
        public bool SchemaExists(ConnectionInfo ci)
        {
            Configuration cfg = NHibernateSessionManager.GetNHibernateConfiguration(ci);
            var dialect = Dialect.GetDialect(cfg.Properties);
            // Starts from the dialect's default properties and then overwrites them with the
            // configured ones, so explicit settings win.
            var dbsettings = new Dictionary<string, string>(dialect.DefaultProperties);
            foreach (KeyValuePair<string, string> p in cfg.Properties)
            {
                dbsettings[p.Key] = p.Value;
            }

            var connectionHelper = new ManagedProviderConnectionHelper(dbsettings);
            // Prepare opens the connection, and the finally block releases it even when reading
            // the metadata throws.
            connectionHelper.Prepare();
            try
            {
                DatabaseMetadata dbmeta = new DatabaseMetadata(connectionHelper.Connection, dialect, false);
                string defaultCatalog = PropertiesHelper.GetString("default_catalog", dbsettings, null);
                string defaultSchema = PropertiesHelper.GetString("default_schema", dbsettings, null);

                // GetTableMetadata returns null when the table is absent, and that null becomes
                // the false result.
                var md = dbmeta.GetTableMetadata("schemametadata", defaultSchema, defaultCatalog, false);

                return md != null;
            }
            finally
            {
                connectionHelper.Release();
            }
        }
    }

}
