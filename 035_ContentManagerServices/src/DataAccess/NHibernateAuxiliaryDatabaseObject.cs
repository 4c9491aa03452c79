/*
 * Records a schema version row through NHibernate auxiliary database objects: the create script
 * inserts the schema version, current time and application version into schemametadata. The base
 * class applies to every dialect and returns its subclass's CreateString, and two subclasses give
 * SQL Server and MySQL forms.
 */
using System;
using System.Collections.Generic;

using NHibernate.Dialect;
using NHibernate.Engine;
using NHibernate.Mapping;

using ContentManager.DataModel;

namespace ContentManager.Services.DataAccess;

public abstract class NHibernateAuxiliaryDatabaseObject : IAuxiliaryDatabaseObject {
    protected abstract string CreateString { get; }

    public void AddDialectScope(string dialectName) {
        // intentionally blank - we don't use dialect-specific processing
        // in this object, because we want exactly the same logic for MySQL and SQL Server.
    }

    public bool AppliesToDialect(Dialect dialect) {
        return true;
    }

    public void SetParameterValues(IDictionary<string, string> parameters) {
        // not used
    }

    /// <summary>
    /// Ignores its arguments, so only CreateString decides the result.
    /// </summary>
    public string SqlCreateString(Dialect dialect, IMapping p, string defaultCatalog, string defaultSchema) {
        return CreateString;
    }

    /// <summary>
    /// Returns an empty string, giving no drop statement.
    /// </summary>
    public string SqlDropString(Dialect dialect, string defaultCatalog, string defaultSchema) {
        return String.Empty;
    }
}

public class NHibernateAuxSqlServerDatabaseObject : NHibernateAuxiliaryDatabaseObject {
    /// <summary>
    /// Inserts by position, so the table's columns must run schema version, date, app version.
    /// </summary>
    protected override string CreateString => $"insert into schemametadata values ('{NHibernateDataAccess.SchemaVersion}', getdate(), '{ApplicationInfo.ContentManagerVersion}')";
}

public class NHibernateAuxMySqlDatabaseObject : NHibernateAuxiliaryDatabaseObject {
    /// <summary>
    /// Names the columns, so their order in the table does not matter.
    /// </summary>
    protected override string CreateString => $"insert into schemametadata (schemaversion, savedate, appversion) values ('{NHibernateDataAccess.SchemaVersion}', now(), '{ApplicationInfo.ContentManagerVersion}')";
}
