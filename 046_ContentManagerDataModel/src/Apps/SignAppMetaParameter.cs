/*
 * Serializable, cloneable descriptors for sign app parameters, aspect ratios and resolutions.
 * SignAppMetaParameter hides its enum control kind from XML and writes it through a string twin
 * property. SupportedAspectRatio and SupportedResolution share one pattern. Each has a separator
 * constant and a culture-aware ToString. Each has value equality on X and Y with a matching hash,
 * and TryParse and ParseOrNull that split text on the same separator.
 */
using System;

namespace ContentManager.DataModel.Apps {
	[Serializable]
	public class SignAppMetaParameter : ICloneable {
		public enum ControlType {
			Best,
			Hidden,
			TextBox,
			Dropdown,
			Checkbox,
			NumberSpinner,
			Date,
			TextFormat,
			Time,
			TimeSpan,
			Url,
			UrlDialog,
			Table,
			Color,
			ContentFeed,
		}

		public SignAppMetaParameter() { Control = ControlType.Best; }

		[ExternalProperty("property_name", ExternalPropertyAttribute.TabType.General, true, 0, "", false, false, false)]
		public string Name { get; set; }
		[ExternalProperty("property_description", 10)]
		public string Description { get; set; }
		[ExternalProperty("property_group", 20)]
		public string Group { get; set; }
		[ExternalProperty("property_parameterControlType", 30), System.Xml.Serialization.XmlIgnore]
		public ControlType Control {
			get; set;
		}
		/// <summary>
		/// XML reads and writes Control through this string. The setter passes the text and TextBox
		/// to Util.EnumUtils.Convert, while the constructor starts a new parameter at Best.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Control")]
		public string SerializableControl {
			get => Control.ToString();
			set => Control = Util.EnumUtils.Convert(this, value, ControlType.TextBox);
		}

		[ExternalProperty("property_defaultParameterValue", 40)]
		public string DefaultValue { get; set; }
		[ExternalProperty("property_parameterDomain", 50)]
		public string Domain { get; set; }
		[ExternalProperty("property_isRequired", 60)]
		public bool IsRequired { get; set; }
		[ExternalProperty("property_visibilityExpression", 70)]
		public string VisibilityExpression { get; set; }

		/// <summary>
		/// Copies each property by hand, so a property added later must be added here too or clones
		/// will not carry it.
		/// </summary>
		public object Clone() {
			return new SignAppMetaParameter {
				Control = this.Control,
				DefaultValue = this.DefaultValue,
				Description = this.Description,
				Domain = this.Domain,
				Group = this.Group,
				IsRequired = this.IsRequired,
				Name = this.Name,
				VisibilityExpression = this.VisibilityExpression
			};
		}
	}

	[Serializable]
	public class SupportedAspectRatio : ICloneable {
		public const char Separator = ':';
		public SupportedAspectRatio() { }

		[ExternalProperty("property_x")]
		public int X { get; set; }
		[ExternalProperty("property_y")]
		public int Y { get; set; }

		public override string ToString() {
			return ToString(null);
		}

		/// <summary>
		/// A null provider falls back to Util.I18n.LocalCulture; X=16 and Y=9 give "16:9".
		/// </summary>
		public string ToString(IFormatProvider provider) {
			if (provider == null) {
				provider = Util.I18n.LocalCulture;
			}
			return X.ToString(provider) + Separator + Y.ToString(provider);
		}

		/// <summary>
		/// The as cast makes null or any other type return false; GetHashCode combines the same X
		/// and Y, so equal ratios hash alike.
		/// </summary>
		public override bool Equals(object obj) {
			SupportedAspectRatio that = obj as SupportedAspectRatio;
			return that != null && this.X == that.X && this.Y == that.Y;
		}

		public override int GetHashCode() {
			return ZalvaTro.Base.HashHelper.GetHashCode(X, Y);
		}

		public object Clone() {
			return new SupportedAspectRatio {
				X = this.X,
				Y = this.Y,
			};
		}

		/// <summary>
		/// Needs exactly two parts, each trimmed and parsed as an int with the current culture. "
		/// 16 : 9 " gives 16 and 9, while "16:9:1", "16" or "4:3.5" return false and leave result
		/// null.
		/// </summary>
		public static bool TryParse(string s, out SupportedAspectRatio result) {
			bool success = false;
			result = null;
			if (!String.IsNullOrEmpty(s)) {
				var parts = s.Split(Separator);
				if (parts.Length == 2 && int.TryParse(parts[0].Trim(), out int x) && int.TryParse(parts[1].Trim(), out int y)) {
					result = new SupportedAspectRatio {
						X = x,
						Y = y,
					};
					success = true;
				}
			}
			return success;
		}

		/// <summary>
		/// Returns null when parsing fails, because TryParse sets result to null first.
		/// </summary>
		public static SupportedAspectRatio ParseOrNull(string s) {
			SupportedAspectRatio result;
			TryParse(s, out result);
			return result;
		}

	}

	[Serializable]
	public class SupportedResolution : ICloneable {
		public const char Separator = 'x';
		public SupportedResolution() { }

		[ExternalProperty("property_width")]
		public double X { get; set; }
		[ExternalProperty("property_height")]
		public double Y { get; set; }

		public override string ToString() {
			return ToString(null);
		}

		/// <summary>
		/// Same culture fallback; X=1920 and Y=1080 give "1920x1080".
		/// </summary>
		public string ToString(IFormatProvider provider) {
			if (provider == null) {
				provider = Util.I18n.LocalCulture;
			}

			return X.ToString(provider) + Separator + Y.ToString(provider);
		}

		/// <summary>
		/// Compares doubles exactly, so 1920 and 1920.0000001 are unequal.
		/// </summary>
		public override bool Equals(object obj) {
			SupportedResolution that = obj as SupportedResolution;
			return that != null && this.X == that.X && this.Y == that.Y;
		}

		public override int GetHashCode() {
			return ZalvaTro.Base.HashHelper.GetHashCode(X, Y);
		}

		public object Clone() {
			return new SupportedResolution {
				X = this.X,
				Y = this.Y,
			};
		}

		/// <summary>
		/// Splits on lowercase x only: "1920x1080" yields 1920 and 1080, but "1920X1080" stays one
		/// part and fails. Parts go through double.TryParse with the current culture.
		/// </summary>
		public static bool TryParse(string s, out SupportedResolution result) {
			bool success = false;
			result = null;
			if (!String.IsNullOrEmpty(s)) {
				var parts = s.Split(Separator);
				if (parts.Length == 2 && double.TryParse(parts[0].Trim(), out double x) && double.TryParse(parts[1].Trim(), out double y)) {
					result = new SupportedResolution {
						X = x,
						Y = y,
					};
					success = true;
				}
			}
			return success;
		}

		public static SupportedResolution ParseOrNull(string s) {
			SupportedResolution result;
			TryParse(s, out result);
			return result;
		}
	}
}
