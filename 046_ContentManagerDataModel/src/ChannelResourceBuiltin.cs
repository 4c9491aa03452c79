/*
 * Marks a field as filled from a channel resource, chosen by its Key. Equality and hashing use
 * only that key.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	[Serializable]
	public class ChannelResourceBuiltin : FieldDataBuiltin
	{
		[ExternalProperty("property_resourceKey")]
		public virtual string Key
		{
			get => _key;
			set
			{
				// A null assignment is ignored, so Key stays non-null and starts as the empty
				// string. This holds for the constructor too, since it goes through this setter.
				if (value != null)
					_key = value;
			}
		}

		private string _key = string.Empty;


		public ChannelResourceBuiltin()
		{ }

		public ChannelResourceBuiltin( string key )
		{
			Key = key;
		}


		public override bool Equals( object obj )
		{
			switch( obj )
			{
				case ChannelResourceBuiltin builtin:
					if( ReferenceEquals(this, obj) )
						return true;
			
					return EqualsHelpers.ObjectEquals(Key, builtin.Key );
				default:
					return false;
			}
		}

		public override int GetHashCode()
		{
			return EqualsHelpers.ObjectGetHashCode(Key);
		}

		public override void Assign( object source )
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign( source );
				var input = (ChannelResourceBuiltin) source;
				Key = input.Key;
			}
		}

		public override string Description
		{
			// For example, the key "logo" gives "Resource[logo]".
			get { return "Resource[" + Key + "]"; }
		}
	}
}
