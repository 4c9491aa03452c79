/*
 * Describes an embedded font by its location and its family, stretch, style and weight strings.
 * The font reaches XML through FontUrl and JSON through the read-only Location view. Equality,
 * hashing and display all use the same five values. Assign copies them after the base copy, and
 * DependentPersistentItems adds the location to the base list.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;
using System.Xml.Serialization;
using ZalvaTro.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>JSON-capable structure for embedded resource</summary>
	public class CustomFont : BaseLevel
	{
		[ExternalProperty("property_location")]
		[JsonIgnore]
		public virtual DynamicUrl FontUrl { get; set; }
		/// <summary>JSON serialization-capable DynamicUrl</summary>
		[XmlIgnore]
		public virtual object Location
		{
			get
			{
				// JSON sees the URL only in this flattened form, because FontUrl itself carries
				// JsonIgnore.
				return JsonSerializer.LocationAsSimpleObject(FontUrl);
			}
			set
			{
				// Reading a Location back from JSON always ends here, so fonts can be written to
				// JSON but not read from it.
				throw new NotSupportedException("JSON de-serialization of custom fonts.");
			}
		}

		[ExternalProperty("property_fontFamily")]
		public virtual String Family { get; set; }

		[ExternalProperty("property_wpfFontStretch")]
		public virtual String Stretch { get; set; }

		[ExternalProperty("property_wpfFontStyle")]
		public virtual String Style { get; set; }

		[ExternalProperty("property_wpfFontWeight")]
		public virtual String Weight { get; set; }

		[JsonIgnore]
		public override bool NameSpecified
		{
			get
			{
				// Under the XmlSerializer Specified convention, returning false keeps Name out of
				// the XML output.
				return false;
			}
		}
		public override bool Equals(object that)
		{
			if (this == that)
			{
				return true;
			}

			var ret = false;
			var t =  that as CustomFont;
			// Requiring the exact runtime type means a subclass instance never equals a plain
			// CustomFont; Name is not part of the comparison.
			if (t != null && t.GetType() == this.GetType())
			{
				ret = ZalvaTro.Base.EqualsHelpers.ObjectEquals(FontUrl, t.FontUrl)
					&& t.Weight == Weight
					&& t.Style == Style
					&& t.Stretch == Stretch
					&& t.Family == Family
					;
			}

			return ret;
		}

		public override int GetHashCode()
		{
			return ZalvaTro.Base.HashHelper.GetHashCode(FontUrl, Family, Stretch, Style, Weight);
		}

		public override string ToString()
		{
			return $@"Font family: ""{Family}"", Location: ""{FontUrl}"", Style: {Style}, Stretch: {Stretch}, Weight: {Weight}";
		}

		public override void Assign(object source)
		{
			if (this == source)
			{
				return;
			}
			base.Assign(source);
			var cf =  (CustomFont)source;
			// When Cloning is set the URL goes through Clone; otherwise both fonts hold the same
			// DynamicUrl reference.
			FontUrl = Cloning ? Clone<DynamicUrl>(cf.FontUrl) : cf.FontUrl;
			Family = cf.Family;
			Stretch = cf.Stretch;
			Style = cf.Style;
			Weight = cf.Weight;
		}

		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				// Builds a fresh list so the base collection is left untouched, then appends the
				// URL only when one is set.
				var ret = new List<ILevel>(base.DependentPersistentItems);
				if (FontUrl != null)
				{
					ret.Add(FontUrl);
				}
				return ret;
			}
		}
	}
}
