/*
 * Maps one XML column to one DataModel object of type T for NHibernate. Reading deserializes the
 * column text with XmlSerializer<T>, writing serializes the object back, and copies are made
 * through ICloneable.Clone. BaseXmlType supplies the other IUserType members and picks the
 * column's SQL type, so concrete subclasses only need to fix T.
 */
using ContentManager.Util;
using ZalvaTro.Base;
using NHibernate;
using NHibernate.Engine;
using System;
using System.Data.Common;

namespace ContentManager.Services.DataAccess
{
    /// <summary>
    /// Reflect the database XML columns to/from the specialized objects in the DataModel
    /// using the NHibernate-provided IUserType interface, which allows for 
    /// plugging in custom serialization/deserialization and conversion methods
    /// for the mapped Xml columns.
    /// </summary>
    /// <typeparam name="T">Any type of BaseLevel in the DataModel that has an Xml analogue in the Database</typeparam>
    public abstract class BaseLevelXmlType<T> : BaseXmlType where T : class, ICloneable
    {
        #region IUserType members
        public override Type ReturnedType
        {
            get
            {
                return typeof(T);
            }
        }
        #endregion

        #region XmlType members
        /// <summary>
        /// A null value, or one that is not a T, gives null. Otherwise the result is a Clone, so
        /// NHibernate's snapshot is a separate object from the entity's value, to the depth that
        /// Clone copies.
        /// </summary>
        public override object DeepCopy(object value)
        {
            T retVal = default(T);
            var level = value as T;
            if (level != null)
            {
                retVal = (T)level.Clone();
            }
            return retVal;
        }

        public override bool Equals(Object x, Object y)
        {
            return EqualsHelpers.ObjectEquals<object>(x, y);
        }

        public override int GetHashCode(Object x)
        {
            return EqualsHelpers.ObjectGetHashCode<object>(x);
        }

        public override object NullSafeGet(DbDataReader rs, string[] names, ISessionImplementor session, Object owner)
        {
            return TypedNullSafeGet(rs, names, owner);
        }

        public override void NullSafeSet(DbCommand cmd, Object value, int index, ISessionImplementor session)
        {
            TypedNullSafeSet(cmd, value, index);
        }
        #endregion

        #region Private implementations
        private static T TypedNullSafeGet(DbDataReader rs, string[] names, Object owner)
        {
            // Any count other than one, including zero, throws, because the value is read from a
            // single column.
            if (names.Length != 1)
                throw new InvalidOperationException("Names array has more than one element - can't handle this!");

            T retVal = default(T);

            // A DBNull or any other non-string column value becomes null instead of being
            // deserialized.
            var dbValue = rs[names[0]] as string;
            if (dbValue != null)
            {
                var serializer = new XmlSerializer<T>();
                retVal = serializer.FromString(dbValue);
            }
            return retVal;
        }

        private static void TypedNullSafeSet(DbCommand cmd, Object value, int index)
        {
            var parameter = cmd.Parameters[index];
            var level = value as T;
            // A null value, or one that is not a T, is written as database NULL.
            if (level == null)
            {
                parameter.Value = DBNull.Value;
                return;
            }
            var serializer = new XmlSerializer<T>();
            parameter.Value = serializer.ToStringNoHeader(level);
        }
        #endregion
    }
}
