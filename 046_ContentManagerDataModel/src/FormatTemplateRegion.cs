using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary><c>FormatTemplateRegion</c> holds the properties regarding display
	/// of content and position of a region in a <c>FormatTemplate</c></summary>
	[Serializable]
	[XmlInclude(typeof(ScrollingFormatTemplateRegion))]
	public class FormatTemplateRegion : FormatTemplate
	{
		private IList<String> _allowedContentTypeNames = new List<String>();
		private FormatTemplate _template;
		private Boolean _allowAllContent = true;
		private TextFormat _textFormat;
		private EffectData _effectData;
		private Int32 _x;
		private Int32 _y;
		private Int32 _zIndex;
		private Int32 _externalZIndex = 1;
		private Boolean _scrollsText;
		private TextScrollBehavior _scrollBehavior;
		private Boolean _playAsSeparateProcess;
		private Boolean _playAsSeparateWindow;
		private String _spanRegionName;
		private FormatTemplateRegionBorder _border;
		private DynamicUrl _rssTransformUrl;

		//Constructors go here

		/// <summary>Assign defaults for empty instantiations of FormatTemplateRegion
		/// </summary>
		public FormatTemplateRegion() :
			base(Color.Transparent)
		{
		}

		/// <summary>Copy constructor. Used when there's a scrolling region, but no
		/// scrolling text. Generates a new region to fit in with the others.
		/// Important that names are the same, so when another output is activated,
		/// it will identify corresponding regions on the two templates. However,
		/// generated GUIDs will be unique, hence the <see cref="AssignIds"/>.
		/// </summary>
		/// <param name="region">Original region to copy from</param>
		public FormatTemplateRegion(ScrollingFormatTemplateRegion region)
		{
			// Assign copies the name along with everything else, so the new region keeps the
			// scrolling region's name and corresponding regions can be matched across templates.
			Assign(region);
			AssignIds(region);
			// Set after Assign, because Assign copies ScrollsText from the source and would
			// otherwise overwrite it.
			ScrollsText = false;
		}

		/// <summary>Call this before persisting data. Initializes position,
		/// z-order, and naming based on what already exists for that salespoint.
		/// This is used instead of a copy constructor, since we can't copy items
		/// w/o having a salespoint backpointer to check against
		/// </summary>
		/// <param name="owner">Template owner</param>
		/// <param name="nameTemplate">Template to give region name. Default
		/// region name is "Region #"</param>
		public virtual void Initialize(FormatTemplate owner, String nameTemplate = NameTemplate)
		{
			// An explicit null argument overrides the default parameter, so it is replaced with
			// "Region {0}" here.
			if (nameTemplate == null)
			{
				nameTemplate = NameTemplate;
			}

			Parent = owner;
			Int32 zIndex = 0;
			Int32 regionCount = 0;

			// The new ZIndex is one above the highest existing one, so the region lands on top.
			// For example, existing z-orders 0, 3 and 1 give 4. With no regions it is 0.
			foreach (FormatTemplateRegion reg in
				owner.FormatTemplateRegions)
			{
				if (reg.ZIndex >= zIndex)
				{
					zIndex = reg.ZIndex + 1;
				}
				regionCount++;
			}

			ZIndex = zIndex;
			X = 8;
			Y = 8;
			Width = 640;
			Height = 480;

			// The first candidate name is based on the region count plus one. If that name is
			// taken, numbering restarts at 1 and climbs until a name is free. For example, with
			// "Region 1" and "Region 3" present, the candidate "Region 3" clashes and the loop
			// settles on "Region 2".
			if (nameTemplate.Contains("{0}"))
			{
				Name = String.Format(nameTemplate, regionCount + 1);
				Boolean foundUniqueName = false;
				// also handle repeated existing names
				Int32 sequence = 1;
				while (!foundUniqueName)
				{
					foundUniqueName = true;
					foreach (FormatTemplateRegion reg in
						owner.FormatTemplateRegions)
					{
						// The rescan starts over after every renaming, because a new candidate may
						// clash with a region already checked.
						if (reg.Name == this.Name)
						{
							Name = String.Format(nameTemplate, sequence++);
							foundUniqueName = false;
							break;
						}
					}
				}
			}
			else
			{
				// Without a {0} placeholder the name is used exactly as given, and duplicates are
				// not checked.
				Name = nameTemplate;
			}
		}

		[XmlIgnore]
		public override Guid SequenceRegionId
		{
			get
			{
				return base.SequenceRegionId;
			}
			set
			{
				base.SequenceRegionId = value;
			}
		}

		[XmlIgnore]
		public override String PlayerBackColorHtml
		{
			get
			{
				return base.PlayerBackColorHtml;
			}
			set
			{
				base.PlayerBackColorHtml = value;
			}
		}

		/// <summary>
		/// XSLT-capable URL returning XML or RSS
		/// </summary>
		[ExternalProperty("property_rssTransformLocation",
			ExternalPropertyAttribute.TabType.Advanced)]
		public virtual DynamicUrl RssTransformUrl
		{
			get
			{
				return this._rssTransformUrl;
			}
			set
			{
				ProcessChange(ref _rssTransformUrl, value, "RSS transform",
					BaseLevel.Changed);
			}
		}
		public virtual String RssTransformName
		{
			get
			{
				return RssTransformUrl?.ToString() ?? String.Empty;
			}
			set
			{
				// Only fills in a URL when none exists yet. An empty value, or an existing URL,
				// leaves RssTransformUrl unchanged.
				if(!String.IsNullOrEmpty(value))
				{
					if(RssTransformUrl == null)
					{
						this.RssTransformUrl = new DynamicUrl(value);
					}
				}
			}
		}

		[ExternalProperty("property_x")]
		public virtual Int32 X
		{
			get
			{
				return _x;
			}
			set
			{
				ProcessChange(ref _x, value, "X");
			}
		}

		[ExternalProperty("property_y")]
		public virtual Int32 Y
		{
			get
			{
				return _y;
			}
			set
			{
				ProcessChange(ref _y, value, "Y");
			}
		}

		/// <summary>Internal (player, browser, etc. ) Z order
		/// </summary>
		[ExternalProperty("property_z")]
		public virtual Int32 ZIndex
		{
			get
			{
				return _zIndex;
			}
			set
			{
				ProcessChange(ref _zIndex, value, "Z order");
			}
		}

		[ExternalProperty("property_opacity", ExternalPropertyAttribute.TabType.General,
			false, 110, "background")]
		public override Int32 Opacity
		{
			get
			{
				return base.Opacity;
			}
			set
			{
				base.Opacity = value;
			}
		}

		[ExternalProperty("property_scrollsText")]
		public virtual Boolean ScrollsText
		{
			get
			{
				return _scrollsText;
			}
			set
			{
				ProcessChange(ref _scrollsText, value, "Scroll text");
			}
		}

		[XmlIgnore]
		public virtual TextScrollBehavior ScrollBehavior
		{
			get
			{
				return this._scrollBehavior;
			}
			set
			{
				ProcessChange(ref _scrollBehavior, value, "Scroll behavior");
			}
		}

		[XmlElement("ScrollBehavior")]
		public virtual String SerializableScrollBehavior
		{
			get
			{
				return ScrollBehavior.ToString();
			}
			set
			{
				// Writes the field directly, so no change is recorded during XML load. Text that
				// does not convert falls back to CurrentCulture.
				this._scrollBehavior = EnumUtils.Convert<TextScrollBehavior>(this, value,
					TextScrollBehavior.CurrentCulture);
			}
		}

		public virtual Boolean AllowAllContent
		{
			get
			{
				return _allowAllContent;
			}
			set
			{
					ProcessChange(ref _allowAllContent, value, "Allow all content");
			}
		}

		[ExternalProperty("property_border")]
		public virtual FormatTemplateRegionBorder Border
		{
			get
			{
				return this._border;
			}
			set
			{
				ProcessChange(ref _border, value, "Border");
			}
		}

		[XmlIgnore]
		public virtual Point Location
		{
			get
			{
				return new Point(X, Y);
			}
			set
			{
				X = value.X;
				Y = value.Y;
			}
		}

		[XmlIgnore]
		public virtual Rectangle Bounds
		{
			get
			{
				return new Rectangle(X, Y, Width, Height);
			}
			set
			{
				Width = value.Width;
				Height = value.Height;
				X = value.X;
				Y = value.Y;
			}
		}

		[XmlIgnore]
		public virtual FormatTemplate Template
		{
			get
			{
				return _template;
			}
			set
			{
				_template = value;
			}
		}

		[XmlIgnore]
		public virtual IList<Type> AllowedContentTypes
		{
			get
			{
				// Builds a new list on every get, so adding to the returned list does not change
				// the region. Use the setter or AllowedContentTypeNames instead.
				IList<Type> ret = new List<Type>();
				foreach (String s in AllowedContentTypeNames)
				{
					ret.Add(TypeUtil.GetType(s));
				}
				return ret;
			}
			set
			{
				// Types are stored as assembly-qualified names, so they can be resolved again
				// through TypeUtil.
				ProcessListChange(_allowedContentTypeNames, value == null ? null :
					value.Select(x => x.AssemblyQualifiedName), "Allowed content");
			}
		}

		[XmlIgnore]
		public virtual IList<String> AllowedContentTypeNames
		{
			get
			{
				return this._allowedContentTypeNames;
			}
			set
			{
				this._allowedContentTypeNames.Clear();
				if (value != null)
				{
					foreach (String s in value)
					{
						this._allowedContentTypeNames.Add(s);
					}
				}
			}
		}

		/// <summary>
		/// Xml serialized list of strings. Does not like interfaces and
		/// abstracts. When we load in, these will already have Assembly names
		/// i.e. on Save, remove assembly name, on load, add it back in
		/// </summary>
		[XmlArray("AllowedContentTypes")]
		public virtual String[] SerializableAllowedContentTypeNames
		{
			get
			{
				List<String> ret = new List<String>();
				foreach (Type s in AllowedContentTypes)
				{
					// Drops the "ContentManager.DataModel." namespace prefix to keep the XML
					// short. The setter adds it back.
					ret.Add(s.FullName.Replace(ContentTypeAssembly, String.Empty));
				}

				return ret.ToArray();
			}
			set
			{
				// Names stored without the prefix get it added back. Type.GetType is then resolved
				// without an assembly name.
				String asmName = ContentTypeAssembly;
				AllowedContentTypeNames.Clear();

				foreach (String s in value)
				{
					String name = s;
					if (name.StartsWith(asmName) == false)
					{
						name = asmName + name;
					}

					Type t = Type.GetType(name);
					AllowedContentTypeNames.Add(t.AssemblyQualifiedName);
				}
			}
		}

		public virtual Boolean IsContentValid(IDataLookupHelper dataHelper, Content c)
		{
			// When all content is allowed, the check short-circuits rather than listing every
			// content type. SystemContent is always accepted.
			Boolean contentValid = true;
			// special case:
			// if all content is allowed then we don't set AllowedContentTypes to all
			// the existing content - this would de incredibly inefficient. instead, we
			// simply have this special case.

			if (AllowAllContent == false && c is SystemContent == false)
			{
				//if we're dealing with a category, we want to allow it if all the
				//content in it is allowed. Example - allow rich media on this region,
				//but the category "Media" contains a ScreenGrabContent. No...

				if (c is ContentCategory)
				{
					// A category is valid only if every item in it is valid. Nested categories are
					// checked recursively, and the loop stops at the first invalid item. An empty
					// category is valid.
					foreach (Guid key in ((ContentCategory)c).Contents.Values)
					{
						contentValid = IsContentValid(dataHelper,
							dataHelper.FindContent(key));
						if (contentValid == false)
						{
							break;
						}
					}
				}
				else
				{
					contentValid = AllowedContentTypes.Contains(c.GetType());
					// QuickTime content is also accepted wherever VideoContent is allowed.
					if (!contentValid && c is QuickTimeContent)
					{
						contentValid = AllowedContentTypes.Contains(typeof(VideoContent));
					}
				}
			}

			return contentValid;
		}

		public virtual void CheckContent(IDataLookupHelper dataHelper, Content c)
		{
			if (!IsContentValid(dataHelper, c))
			{
				throw new ArgumentException("Invalid content type: " +
					c.GetType());
			}
		}

		[XmlIgnore]
		public override ILevel Parent
		{
			get
			{
				return Template;
			}
			set
			{
				Template = (FormatTemplate)value;
			}
		}

		[ExternalProperty("property_textFormat")]
		public virtual TextFormat TextFormat
		{
			get
			{
				return _textFormat;
			}
			set
			{
				ProcessChange(ref _textFormat, value, "Text format",
					BaseLevel.Changed);
			}
		}

		public virtual EffectData EffectData
		{
			get
			{
				return _effectData;
			}
			set
			{
				ProcessChange(ref _effectData, value, "Effect",
					BaseLevel.Changed);
			}
		}

		[ExternalProperty("property_playAsSeparateProcess",
			ExternalPropertyAttribute.TabType.Advanced)]
		public virtual Boolean PlayAsSeparateProcess
		{
			get
			{
				return _playAsSeparateProcess;
			}
			set
			{
				ProcessChange(ref _playAsSeparateProcess, value,
					"Play as separate process");
			}
		}

		public virtual Boolean PlayAsSeparateWindow
		{
			get
			{
				return this._playAsSeparateWindow;
			}
			set
			{
				ProcessChange(ref _playAsSeparateWindow, value,
					"Play as separate window");
			}
		}

		public virtual Int32 ExternalZIndex
		{
			get
			{
				return _externalZIndex;
			}
			set
			{
				// Zero is stored as 1, so the external z-order is never 0. Negative values are
				// kept as given.
				if(value == 0)
				{
					value = 1;
				}
				ProcessChange(ref _externalZIndex, value, "External Z order");
			}
		}

		/// <summary>
		/// If not empty, denotes the name of a region on a different template,
		/// possibly on a differnt salespoint, that should 'span' this region. One of
		/// them has to claim responsibility to not fire a window twice.
		/// If there are two spans we'll call this spanning pairs, but there can be
		/// any number.
		/// </summary>
		public virtual String SpanRegionName
		{
			get
			{
				return this._spanRegionName;
			}
			set
			{
				ProcessChange(ref _spanRegionName, value, "Span region");
			}
		}

		public override Boolean ParentIdSpecified
		{
			get
			{
				return false;
			}
		}

		//Methods go here

		public override void Assign(Object source)
		{
			// Guards against self-assignment. Without it, a self-assigning AllowedContentTypes
			// would clear its own list before reading it.
			if (this == source) { return; }

			base.Assign(source);
			FormatTemplateRegion region = (FormatTemplateRegion)source;
			this.AllowAllContent = region.AllowAllContent;
			// When cloning, the border, text format, effect and URL are deep-copied. Otherwise the
			// instances are shared with the source.
			this.AllowedContentTypes = Cloning ?
				new List<Type>(region.AllowedContentTypes) :
				region.AllowedContentTypes;
			this.BackgroundImage = region.BackgroundImage;
			this.Border = Cloning ? Clone<FormatTemplateRegionBorder>(region.Border) :
				region.Border;
			// Bounds sets Width and Height as well as X and Y.
			this.Bounds = region.Bounds;
			this.ExternalZIndex = region.ExternalZIndex;
			this.PlayAsSeparateProcess = region.PlayAsSeparateProcess;
			this.PlayAsSeparateWindow = region.PlayAsSeparateWindow;
			this.ScrollBehavior = region.ScrollBehavior;
			this.ScrollsText = region.ScrollsText;
			this.TextFormat = Cloning ? Clone<TextFormat>(region.TextFormat) :
				region.TextFormat;
			this.EffectData = Cloning ? Clone<EffectData>(region.EffectData) :
				region.EffectData;
			this.TransparencyKey = region.TransparencyKey;
			this.ZIndex = region.ZIndex;
			this.SpanRegionName = region.SpanRegionName;
			this.RssTransformUrl = Cloning ? Clone<DynamicUrl>(region.RssTransformUrl) :
				region.RssTransformUrl;
		}

		public override Boolean Matches(FormatTemplate template)
		{
			if (base.Matches(template) == false)
			{
				return false;
			}

			FormatTemplateRegion region = (FormatTemplateRegion)template;

			if (AllowAllContent != region.AllowAllContent)
			{
				return false;
			}

			// The type lists are compared as sets: equal counts plus containment, so order does
			// not matter.
			if (AllowedContentTypes.Count !=
				region.AllowedContentTypes.Count)
			{
				return false;
			}

			foreach (Type t in AllowedContentTypes)
			{
				if (!region.AllowedContentTypes.Contains(t))
				{
					return false;
				}
			}

			if (Bounds != region.Bounds)
			{
				return false;
			}

			if (ExternalZIndex != region.ExternalZIndex || ZIndex != region.ZIndex)
			{
				return false;
			}

			if (PlayAsSeparateProcess != region.PlayAsSeparateProcess ||
				PlayAsSeparateWindow != region.PlayAsSeparateWindow)
			{
				return false;
			}

			// Null and non-null compare as different, and two nulls match.
			if ((Border == null && region.Border != null) ||
				(Border != null && Border.Equals(region.Border) == false))
			{
				return false;
			}

			if (ScrollBehavior != region.ScrollBehavior ||
				ScrollsText != region.ScrollsText)
			{
				return false;
			}

			if ((TextFormat == null && region.TextFormat != null) ||
				(TextFormat != null && TextFormat.Equals(region.TextFormat) == false))
			{
				return false;
			}

			//effects are like religion, you either believe or you don't
			if ((EffectData == null && region.EffectData != null) ||
				(EffectData != null && EffectData.Equals(region.EffectData) == false))
			{
				return false;
			}

			if (TransparencyKey != region.TransparencyKey)
			{
				return false;
			}

			if (SpanRegionName != region.SpanRegionName)
			{
				return false;
			}

			//this is different than Equals because we allow renaming templates
			//for it's scheduled regions
			if (!Name.Equals(region.Name))
			{
				return false;
			}

			return true;
		}

		public override ICollection<DynamicUrl> Urls
		{
			get
			{
				// Adds to the collection returned by the base class, which is assumed to be a
				// fresh copy each time.
				ICollection<DynamicUrl> ret = base.Urls;
				if (RssTransformUrl != null)
				{
					ret.Add(RssTransformUrl);
				}
				return ret;
			}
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
				if (EffectData != null)
				{
					ret.Add(EffectData);
				}
				if (RssTransformUrl != null)
				{
					ret.Add(RssTransformUrl);
				}
				return ret;
			}
		}

		/// <summary>Sets rounded corner radius, all corners to the same radius
		/// </summary>
		/// <param name="value">Radius</param>
		public virtual void SetUniformBorderCornerRadius(Double value)
		{
			// Creates a default border (white, zero thickness) if none exists, so the radius can
			// always be applied.
			if(this.Border == null)
			{
				Border = new();
			}
			this.Border.SetUniformCornerRadius(value);
		}

		public override Boolean IsContainerForScheduledItems
		{
			get
			{
				return false;
			}
		}

		private static readonly String ContentTypeAssembly = "ContentManager.DataModel.";
		private const String NameTemplate = "Region {0}";
	}
}
