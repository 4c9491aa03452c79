/*
 * Holds an effect's name plus a string-to-string attribute map keyed with Event.Comparer. The same
 * map is exposed three ways: as a live dictionary, as a JSON string for database storage, and as
 * an array of key/value rows for XML. SetAttribute writes through the dictionary and then hands
 * the key and value to MarkChanged. Equals and GetHashCode both use the name and the attributes.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary><c>EffectData</c> is a structure containing information provided
	/// about a transition <c>Effect</c>.
	/// </summary>
	public class EffectData : BaseLevel
	{
		/// <summary>
		/// Readonly, so this one instance is never replaced; every setter and deserializer works on
		/// it, and references obtained from Attributes keep seeing later changes.
		/// </summary>
		private readonly IDictionary<String, String> _attributes =
			new Dictionary<String, String>(Event.Comparer);

		/// <summary> Dictionary containing effect specific attributes</summary>
		[XmlIgnore]
		[ExternalProperty("property_attributes")]
		public virtual IDictionary<String, String> Attributes
		{
			get
			{
				return _attributes;
			}
			set
			{
				ProcessDictionaryChange(_attributes, value, "Attributes");
			}
		}

		[XmlIgnore]
		public virtual String DbSerializableAttributes
		{
			get
			{
				return JsonDictionarySerializer.Serialize(this._attributes);
			}
			set
			{
				JsonDictionarySerializer.Deserialize(value, this._attributes);
			}
		}

		[XmlArray("Attributes")]
		public virtual String[][] SerializedAttributes
		{
			get
			{
				// Each entry becomes a two-element row of key then value; attributes {duration: 2}
				// give [["duration","2"]].
				String[][] array = new String[_attributes.Keys.Count][];
				Int32 count = 0;

				foreach (String key in _attributes.Keys)
				{
					String value = _attributes[key];
					array[count] = new String[] { key, value };
					count++;
				}

				return array;
			}
			set
			{
				// Clears first, so a null array leaves the map empty. Each row needs at least two
				// elements, and a repeated key keeps the value from its last row.
				_attributes.Clear();
				if (value != null)
				{
					foreach (String[] s in value)
					{
						String key = s[0];
						String val = s[1];
						this._attributes[key] = val;
					}
				}
			}
		}

		public virtual Boolean TryGetAttributeValue(String name, out String value)
		{
			return _attributes.TryGetValue(name, out value);
		}

		public virtual void SetAttribute(String key, String value)
		{
			// Writes through the Attributes getter straight into the backing dictionary, then
			// passes the key and new value to MarkChanged.
			Attributes[key] = value;
			MarkChanged(key, value);
		}

		public override void Assign(Object source)
		{
			if (this != source)
			{
				EffectData data = (EffectData)source;
				this.Name = data.Name;
				// Only Name and the attributes are copied. When Cloning is set the dictionary goes
				// through CloneDictionary; otherwise the source's dictionary is handed to the
				// Attributes setter.
				this.Attributes = Cloning ?
					this.CloneDictionary<string, string>(data.Attributes) : data.Attributes;
			}
		}

		public override Boolean Equals(Object obj)
		{
			EffectData data = obj as EffectData;
			if (data == null)
			{
				return false;
			}
			if (this == obj)
			{
				return true;
			}

			return Name.Equals(data.Name) &&
				ZalvaTro.Base.EqualsHelpers.DictionaryEquals(Attributes, data.Attributes);
		}

		public override Int32 GetHashCode()
		{
			// XORs a fixed seed with the name hash and the dictionary hash, the same two values
			// Equals compares.
			return 42561 ^  //	just something to start with
				Name.GetHashCode() ^
				ZalvaTro.Base.EqualsHelpers.DictionaryGetHashCode(this.Attributes);
		}
		public override String ToString()
		{
			return Name;
		}
	}
}
