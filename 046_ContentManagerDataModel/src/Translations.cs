/*
 * Keeps one Translation per culture plus a default culture. A key is resolved by trying the
 * requested culture, then the default one, then a fallback value. Cultures are CultureInfo keys in
 * memory and culture names in XML, converted in each direction by the serializable properties.
 * GetDefaultTranslation creates the default table on demand, so lookups can add it.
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
	public class Translations : ICloneable
	{
		private CultureInfo _defaultCulture;

		public Translations()
		{
			// Starts from the current UI culture until the default is set or deserialized.
			_defaultCulture = CultureInfo.CurrentUICulture;
			TranslationTables = new Dictionary<CultureInfo, Translation>();
		}

		[XmlIgnore()]
		public CultureInfo DefaultCulture
		{
			get { return _defaultCulture; }
			set { _defaultCulture = value; }
		}

		[XmlElement("DefaultCulture")]
		[ExternalProperty("property_defaultCulture", ExternalPropertyAttribute.TabType.General, false, 100, "", true)]
		public string SerializableDefaultCulture
		{
			get { return _defaultCulture.Name; }
			set { _defaultCulture = new CultureInfo(value); }
		}

		[XmlIgnore()]
		[ExternalProperty("property_translationTables", ExternalPropertyAttribute.TabType.General, false, 100, "", true)]
		public IDictionary<CultureInfo, Translation> TranslationTables { get; private set; }

		[XmlElement("TranslationTables")]
		public SerializableDictionary<string, Translation> SerializableTranslationTables
		{
			get
			{
				var dict = new SerializableDictionary<string, Translation>();
				foreach (var key in TranslationTables.Keys) {
					dict[key.Name] = TranslationTables[key];
				}
				return dict;
			}
			// Rebuilds the table map from culture names; new CultureInfo throws for a name the
			// runtime does not know.
			set
			{
				IDictionary<CultureInfo, Translation> dict = new Dictionary<CultureInfo, Translation>();
				foreach (var key in value.Keys) {
					dict[new CultureInfo(key)] = value[key];
				}
				TranslationTables = dict;
			}
		}

		public object Clone()
		{
			var translations = new Translations();
			// The CultureInfo is shared, while each Translation is cloned so edits to the copy's
			// tables stay separate.
			translations.DefaultCulture = this.DefaultCulture;
			foreach (var sourceKey in this.TranslationTables.Keys)
			{
				translations.TranslationTables[sourceKey] = (Translation)this.TranslationTables[sourceKey].Clone();
			}
			return translations;
		}

		public Translation GetDefaultTranslation()
		{
			if (!TranslationTables.ContainsKey(_defaultCulture))
				TranslationTables[_defaultCulture] = new Translation(_defaultCulture);
			return TranslationTables[_defaultCulture];
		}

		public string GetValue(string key, CultureInfo culture)
		{
			// With no Separator, LastIndexOf gives -1 and the whole key becomes the fallback; for
			// "Menu" + Separator + "Open" the fallback is "Open".
			string suffix = key.Substring(key.LastIndexOf(Translation.Separator) + 1);
			return GetValue(key, suffix, culture);
		}

		public string GetValue(string key, string defaultValue, CultureInfo culture)
		{
			string value = null;
			if (key != null)
			{
				Translation translation;
				if (!TranslationTables.TryGetValue(culture, out translation))
				{
					// A culture with no table falls back to the default table, which this call
					// adds if it is absent.
					translation = GetDefaultTranslation();
				}
				if (translation != null)
				{
					value = translation.GetValue(key);
				}
				// Retries the default table only when the first table was for a different culture,
				// and treats an empty string the same as a missing entry.
				if (String.IsNullOrEmpty(value) && translation != null && translation.Culture != DefaultCulture && TranslationTables.ContainsKey(DefaultCulture))
				{
					translation = TranslationTables[DefaultCulture];
					value = translation.GetValue(key);
				}
				if (String.IsNullOrEmpty(value))
				{
					value = defaultValue;
				}
			}
			return value;
		}
	}
}
