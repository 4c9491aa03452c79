/*
 * Defines NHibernate custom types that store entity arrays and keyed entity dictionaries in a
 * single database column. The array classes only choose the entity type, and their MySql variants
 * override IsSqlServer to return false. EntityDictionaryType keeps a SerializableDictionary as an
 * XML string. NullSafeSet serializes it on write, NullSafeGet deserializes it on read, and
 * DeepCopy clones every value so the copy shares no value objects with the original. The concrete
 * dictionary classes only fix the key and value types, again with MySql twins.
 */
using System;
using System.Data.Common;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Base;

namespace ContentManager.Services.DataAccess
{
	#region Custom data types
	public class TopologyRefArrayType : EntityArrayType<DataModel.Wayfinding.TopologyRef>
	{
	}

	public class DisplayConfigurationInfoArrayType : EntityArrayType<DataModel.DisplayConfigurationInfo>
	{
	}

	public class CloudAppGroupArrayType : EntityArrayType<CloudAppGroupInfo>
	{
	}

	/// <summary>
	/// MySql variant: it maps the same entity array as its counterpart above and differs only in
	/// IsSqlServer returning false.
	/// </summary>
	public class TriggeredBehaviorArrayMySqlType : EntityArrayType<TriggeredBehavior>
	{
		protected override bool IsSqlServer { get { return false; } }
	}

	public class TopologyRefArrayMySqlType : EntityArrayType<DataModel.Wayfinding.TopologyRef>
	{
		protected override bool IsSqlServer { get { return false; } }
	}

	public class DisplayConfigurationInfoArrayMySqlType : EntityArrayType<DataModel.DisplayConfigurationInfo>
	{
		protected override bool IsSqlServer { get { return false; } }
	}

	public class CloudAppGroupArrayMySqlType : EntityArrayType<CloudAppGroupInfo>
	{
		protected override bool IsSqlServer { get { return false; } }
	}
	#endregion EntityArrayType variants

	#region EntityDictionaryType Variants

	/// <summary>
	/// TValue must be a reference type implementing ICloneable because DeepCopy calls Clone on each
	/// value.
	/// </summary>
	public abstract class EntityDictionaryType<TKey, TValue> : BaseXmlType
		where TValue : class, ICloneable
	{
		/// <summary>
		/// Both arguments are cast with as, so a null or an object of another type reaches the
		/// helper as null.
		/// </summary>
		public override bool Equals( object x, object y )
		{
			var anX = x as SerializableDictionary<TKey, TValue>;
			var anY = y as SerializableDictionary<TKey, TValue>;
			return EqualsHelpers.DictionaryEquals( anX, anY );
		}

		public override int GetHashCode( object x )
		{
			var anX = x as SerializableDictionary<TKey, TValue>;
			// A null or non-dictionary argument hashes to 0.
			if( anX == null )
				return 0;
			return EqualsHelpers.DictionaryGetHashCode( anX );
		}

		/// <summary>
		/// Always returns a null dictionary if the database contains a NULL value. If the database entry is a non-null string
		/// then the data will be deserialized.
		/// </summary>
		public override object NullSafeGet( DbDataReader rs, string[] names, NHibernate.Engine.ISessionImplementor session, object owner )
		{
			// Exactly one column name is accepted, so an empty names array throws as well.
			if( names.Length != 1 )
				throw new InvalidOperationException( "Names array has more than one element - can't handle this!" );

			SerializableDictionary<TKey, TValue> result = null;
			// A DBNull or any other non-string column value casts to null, and the result is a
			// null dictionary.
			string xmlValue = rs[names[0]] as string;
			if( xmlValue != null )
			{
				var deserializer = new XmlSerializer<SerializableDictionary<TKey, TValue>>();
				result = deserializer.FromString( xmlValue );
			}

			return result;
		}

		/// <summary>
		/// Sets a non-null DBnull if the value being persisted in the database is null. If the object has a
		/// non-null value then it will be serialized and inserted into the database as an XML string.
		/// </summary>
		public override void NullSafeSet( DbCommand cmd, object value, int index, NHibernate.Engine.ISessionImplementor session )
		{
			DbParameter scalar = cmd.Parameters[index];

			var asCollection = value as SerializableDictionary<TKey, TValue>;
			if( asCollection == null )
			{
				scalar.Value = DBNull.Value;
				return;
			}

			var ar = new XmlSerializer<SerializableDictionary<TKey, TValue>>();
			// The XML is written without its declaration header.
			scalar.Value = ar.ToStringNoHeader( asCollection );
		}

		public override object DeepCopy( object value )
		{
			SerializableDictionary<TKey, TValue> result = null;
			var collection = value as SerializableDictionary<TKey, TValue>;
			if( collection != null )
			{
				result = new SerializableDictionary<TKey, TValue>();
				foreach (var entry in collection)
				{
					// Each value must be non-null, since Clone is called on it; keys are added as
					// they are.
					var clonedItem = (TValue)entry.Value.Clone();
					result.Add(entry.Key, clonedItem);
				}
			}

			return result;
		}

		public override Type ReturnedType => typeof( SerializableDictionary<TKey, TValue> );
	}

	public class DynamicUrlDictionaryType : EntityDictionaryType<string, DynamicUrl>
	{
	}

	public class ChannelSignAppConfigurationType : EntityDictionaryType<Guid, ChannelSignAppConfiguration>
	{
	}

	public class DynamicUrlDictionaryMySqlType : EntityDictionaryType<string, DynamicUrl>
	{
		protected override bool IsSqlServer { get { return false; } }
	}

	public class ChannelSignAppConfigurationMySqlType : EntityDictionaryType<Guid, ChannelSignAppConfiguration>
	{
		protected override bool IsSqlServer { get { return false; } }
	}

	#endregion EntityDictionaryType variants
}
