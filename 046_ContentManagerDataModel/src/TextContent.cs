using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	public class TextContent : Content, ITextFormatted, IUpdatable
	{
		private String _text = String.Empty;
		private Boolean _isMarkup;

		/// <summary>
		/// Both URLs start out set with CopySource deployment, so they are non-null unless cleared.
		/// </summary>
		private DynamicUrl _backgroundUrl = new DynamicUrl(DeploymentBehavior.CopySource);

		// beginning w. Quick Menu Displays, the textual content now can also use
		// dynamic url, e.g. an RSS widget
		private DynamicUrl _textUrl = new DynamicUrl(DeploymentBehavior.CopySource);
		private TextFormat _textFormat;

		/// <summary>Contents of an embedded label, like favorite
		/// foods marquee
		/// </summary>
		[ExternalProperty("property_text", ExternalPropertyAttribute.TabType.General,
			false, 100, "text")]
		public virtual String Text
		{
			get
			{
				return _text;
			}
			set
			{
				// cannot use property initializer when ExternalProperty is used
				var emptyable = String.IsNullOrEmpty(value) ? String.Empty : value;

				ProcessChange(ref _text, emptyable, "Text");
			}
		}

		/// <summary>Not set or do not know -> false
		///</summary>
		[ExternalProperty("property_isMarkup", ExternalPropertyAttribute.TabType.General,
			false, 120, "text")]
		public virtual Boolean IsMarkup
		{
			get
			{
				return _isMarkup;
			}
			set
			{
				ProcessChange(ref _isMarkup, value, "Is markup");
			}
		}

		/// <summary>
		/// XmlIgnore applies to the base DynamicUrl, which is left out of the XML for text content.
		/// </summary>
		[XmlIgnore]
		// in this case we want the ContentMgr to maintain a copy of the file on
		// update.
		public override DynamicUrl DynamicUrl
		{
			get
			{
				return base.DynamicUrl;
			}
			set
			{
				base.DynamicUrl = value;
			}
		}

		/// <summary>Optional location for a custom background </summary>
		[ExternalProperty("property_backgroundLocation")]
		public virtual DynamicUrl BackgroundUrl
		{
			get
			{
				return _backgroundUrl;
			}
			set
			{
				ProcessChange(ref _backgroundUrl, value, "Background",
					BaseLevel.Changed);
			}
		}

		/// <summary>Location to resolve text from </summary>
		[ExternalProperty("property_textLocation", ExternalPropertyAttribute.TabType.General, false, 110, "text")]
		public virtual DynamicUrl TextUrl
		{
			get
			{
				return _textUrl;
			}
			set
			{
				ProcessChange(ref _textUrl, value, "Text URL",
					BaseLevel.Changed);
			}
		}

		/// <summary>Custom Update for TextContent, less than frequent default</summary>
		[XmlIgnore]
		[ExternalProperty("property_updateInterval", ExternalPropertyAttribute.TabType.General, false, 120, "text")]
		public override TimeSpan UpdateInterval
		{
			get
			{
				return base.UpdateInterval;
			}
			set
			{
				base.UpdateInterval = value;
			}
		}

		public virtual TextFormat TextFormat
		{
			get
			{
				return _textFormat;
			}
			set
			{
				ProcessChange(ref _textFormat, value, "Format");
			}
		}

		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				ICollection<DynamicUrl> ret = base.Urls;
				if (BackgroundUrl != null)
				{
					ret.Add(BackgroundUrl);
				}
				if (TextUrl != null)
				{
					ret.Add(TextUrl);
				}
				return ret;
			}
		}

		//Methods go here

		public override void Assign(Object source)
		{
			if (this == source) { return; }

			base.Assign(source);
			TextContent tc = (TextContent)source;
			// Text goes through its setter, so a null from the source becomes an empty string.
			IsMarkup = tc.IsMarkup;
			Text = tc.Text;
			this.TextFormat = Cloning ? Clone<TextFormat>(tc.TextFormat) : tc.TextFormat;
			BackgroundUrl = Cloning ? Clone<DynamicUrl>(tc.BackgroundUrl) : tc.BackgroundUrl;
			TextUrl = Cloning ? Clone<DynamicUrl>(tc.TextUrl) : tc.TextUrl;
		}
		protected override IList<ILevel> DependentPersistentItems
		{
			get
			{
				List<ILevel> ret = new List<ILevel>(base.DependentPersistentItems);
				if (TextFormat != null)
				{
					ret.Add(TextFormat);
				}
				if (BackgroundUrl != null)
				{
					ret.Add(BackgroundUrl);
				}
				if (TextUrl != null)
				{
					ret.Add(TextUrl);
				}
				return ret;
			}
		}
	}
}
