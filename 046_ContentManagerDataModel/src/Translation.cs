/*
 * Holds one culture's table from keys to translated text and resolves a key by exact match first,
 * then by the part after its last Separator.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

using ZalvaTro.Base;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	[Serializable()]
	public class Translation : ICloneable
	{
		/// <summary>
		/// Marks the boundary in compound keys; Translations.GetValue also uses its last occurrence
		/// to derive a fallback value.
		/// </summary>
		public const char Separator = '\u007F';
		private CultureInfo _culture;

		private Translation()
		{
			Entries = new Dictionary<string, string>();
		}

		public Translation(CultureInfo culture)
			: this()
		{
			Culture = culture;
		}

		[XmlIgnore()]
		public CultureInfo Culture
		{
			get { return _culture; }
			private set { _culture = value; }
		}

		[XmlElement("Culture")]
		public string SerializableDefaultCulture
		{
			get { return Culture.Name; }
			// Deserialization rebuilds Culture from its name, such as "de-DE", and new CultureInfo
			// throws for a name the runtime does not know.
			set { Culture = new CultureInfo(value); }
		}

		[XmlIgnore()]
		[ExternalProperty("property_translation", ExternalPropertyAttribute.TabType.General, false, 100, "", true)]
		public IDictionary<string, string> Entries { get; private set; }

		[XmlElement("Entries")]
		public SerializableDictionary<string, string> SerializableTranslationTables
		{
			get { return new SerializableDictionary<string, string>(Entries); }
			set { Entries =  value; }
		}

		public object Clone()
		{
			var translation = new Translation(this.Culture);
			foreach (var sourceKey in this.Entries.Keys)
			{
				translation.Entries[sourceKey] = this.Entries[sourceKey];
			}
			return translation;
		}

		public string GetValue(string key)
		{
			string value;
			// For a key "Menu" + Separator + "Open" with no exact entry, the second lookup tries
			// "Open". A key without Separator gets one lookup and returns null if that lookup
			// fails.
			if (!Entries.TryGetValue(key, out value) && key.IndexOf(Separator) >= 0)
			{
				Entries.TryGetValue(key.Substring(key.LastIndexOf(Separator) + 1), out value);
			}
			return value;
		}
	}
}
