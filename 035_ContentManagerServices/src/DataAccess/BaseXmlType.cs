/*
 * Base for NHibernate custom types that store an object in one column. It marks the value as
 * mutable and routes caching and merging through the subclass's DeepCopy. It chooses the column
 * type from IsSqlServer: the SQL Server Xml type by default, or a long ansi string when a subclass
 * returns false.
 */
using NHibernate;
using NHibernate.Engine;
using NHibernate.SqlTypes;
using NHibernate.UserTypes;
using System.Data;
using System.Data.Common;

namespace ContentManager.Services.DataAccess
{
    public abstract class BaseXmlType : IUserType
    {
        #region IUserType members
        /// <summary>
        /// Because the value is mutable, NHibernate keeps a DeepCopy snapshot and compares it with
        /// Equals to decide whether the column is dirty.
        /// </summary>
        public bool IsMutable
        {
            get
            {
                return true;
            }
        }

        public SqlType[] SqlTypes
        {
            get
            {
                if (IsSqlServer)
                    return new SqlType[] { new SqlXmlType() };
                // When IsSqlServer is false, the column is declared as an ansi string of length
                // 16777215 instead of the Xml type.
                return new SqlType[] { SqlTypeFactory.GetAnsiString(16777215) };
            }
        }

        /// <summary>
        /// Assemble, Disassemble and Replace all return a fresh DeepCopy, so cached and merged
        /// values are built as new objects rather than handed over as is.
        /// </summary>
        public object Assemble(object cached, object owner)
        {
            return DeepCopy(cached);
        }

        public object Disassemble(object value)
        {
            return DeepCopy(value);
        }

        public object Replace(object original, object target, object owner)
        {
            return DeepCopy(original);
        }
        #endregion

        protected virtual bool IsSqlServer { get { return true; } }

        public abstract object DeepCopy(object value);

        public abstract System.Type ReturnedType { get; }

        public abstract bool Equals(object x, object y);

        public abstract int GetHashCode(object x);

        public abstract object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, object owner);

        public abstract void NullSafeSet(DbCommand cmd, object value, int index, ISessionImplementor session);
    }

    public class SqlXmlType : SqlType
    {
        public SqlXmlType() : base(DbType.Xml) { }
    }
}
