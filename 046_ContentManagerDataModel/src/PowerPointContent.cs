using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Properties that describe instances of PowerPoint content within playlists.
	/// </summary>
	/// 
	/// <remarks>
	/// PowerPoint Content provides properties that enable instances of the object to represent
	/// PowerPoint files within custom timelines.
	/// Instances are contained within <see cref="Playlist"/> objects,
	/// along with other <see cref="Content"/> instances.
	/// PowerPoint content is identified as UrlBased.
	/// </remarks>
	/// 
	/// <seealso cref="Content"/>
	public class PowerPointContent : InteractiveContent, ILoopContent, IUpdatable, IDimensional
	{
		/// <summary>
		/// The type names of the content that can be attached to the PowerPoint player.
		/// </summary>
		public static readonly string[] AttachmentTypeNames = new string[]{ "PowerPoint.Show.8", "PowerPoint.Show.12",
			"PowerPoint.SlideShow.8", "PowerPoint.SlideShow.12", "PowerPoint.ShowMacroEnabled.12", "PowerPoint.SlideShowMacroEnabled.12" };

		/// <summary>
		/// The value to pass as Flags in the send data to set the browser mode flag.
		/// </summary>
		public static readonly uint BrowserFlagValue = 0x800000A0;
		/// <summary>
		/// The Extension for Pre-2007 PowerPoint Show files
		/// </summary>
		public static readonly string Pre2007Extension = "ppt";
		/// <summary>
		/// The Extension for 2007+ PowerPoint Show files
		/// </summary>
		public static readonly string Office2007Extension = "pptx";

		/// <summary>
		/// The backing field for <see cref="LoopTimes"/>.
		/// </summary>
		private int _loopTimes = 1;
		/// <summary>
		/// The backing field for <see cref="OverrideSlideDurations"/>.
		/// </summary>
		private bool _overrideSlideDurations;
		/// <summary>
		/// The backing field for <see cref="Host"/>.
		/// </summary>
		private PowerPointHost _host = PowerPointHost.SimpleSlideShow;

		/// <summary>
		/// Creates a new <see cref="PowerPointContent"/> instance.
		/// </summary>
		public PowerPointContent() : base(DeploymentBehavior.CopySource)
		{
		}

		/// <summary>
		/// Overrides the base to identify this Content as UrlBased.
		/// </summary>
		/// <returns><see langword="true"/> to indicate this is a UrlBased type.</returns>
		public override bool IsUrlBased() { return true; }
		/// <summary>
		/// Gets or sets the number of times the slideshow will loop (not counting the initial run.)
		/// The default is 1, or 1 additional loop.
		/// </summary>
		/// 
		/// <exception cref="ArgumentOutOfRangeException">
		/// An attempt is made to set to a negative value.
		/// </exception>
		[ExternalProperty("property_loop", ExternalPropertyAttribute.TabType.General, false, 200, "duration", false, false, false)]
		public virtual int LoopTimes
		{
			get
			{
				return _loopTimes;
			}
			set
			{
				// Zero is allowed and means the slideshow plays once with no extra loop; the check
				// runs before ProcessChange, so a rejected value leaves the field and its change
				// record untouched.
				if(value < 0)
				{
					throw new ArgumentOutOfRangeException("LoopTimes", value, "The loops value must be non-negative, not " + value + ".");
				}
				ProcessChange(ref _loopTimes, value, "Loops");
			}
		}

		/// <summary>
		/// Overrides the base to deprecate the vestigial polling property.
		/// </summary>
		[ExternalProperty("property_updateInterval")]
		[XmlIgnore]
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
		/// <summary>
		/// Overrides the base to deprecate the vestigial event timeout property.
		/// </summary>
		[XmlIgnore]
		public override TimeSpan IdleTimerDuration
		{
			get
			{
				return base.IdleTimerDuration;
			}
			set
			{
				base.IdleTimerDuration = value;
			}
		}
		/// <summary>
		/// Gets or sets the host that is played during this PowerPoint Content item.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/summary_by_type/most_property_types/*'/>
		[ExternalProperty("property_host")]
		[XmlIgnore]
		public virtual PowerPointHost Host
		{
			get
			{
				return _host;
			}
			set
			{
				// Set through ProcessChange, unlike SerializableHost below.
				ProcessChange(ref _host, value, "Host");
			}
		}

		/// <summary>
		/// Gets or sets the serializable <see cref="String"/> representation of the <see cref="PowerPointHost"/> type used internally.
		/// </summary>
		[XmlElement("Host")]
		public virtual string SerializableHost
		{
			get { return Host.ToString(); }
			// Writes the field directly so loading XML is not recorded as a change; a missing or
			// unknown name becomes SimpleSlideShow.
			set { _host = EnumUtils.Convert<PowerPointHost>(this, value, PowerPointHost.SimpleSlideShow); }
		}
		/// <summary>
		/// Gets or sets the value indicating whether the object will use the specified <see cref="Duration"/> value or
		/// the metadata from the file to determine the displayed time of each slide.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/summary_by_type/most_property_types/*'/>
		[ExternalProperty("property_overrideSlideDurations", ExternalPropertyAttribute.TabType.General, false, 210, "duration", false, false, false)]
		public virtual bool OverrideSlideDurations
		{
			get
			{
				return _overrideSlideDurations;
			}
			set
			{
				ProcessChange(ref _overrideSlideDurations, value, "Override slide durations");
			}
		}
		/// <summary>
		/// Overrides the base to allow the changing of <see cref="PowerPointContent"/> attributes on an
		/// existing object.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/remarks_by_default/*'/>
		/// 
		/// <seealso cref="Content.Assign"/>
		public override void Assign(object source)
		{
			if (this == source) return;

			// Base fields are copied first; the cast below throws if the source is not
			// PowerPointContent, after that partial copy.
			base.Assign(source);
			PowerPointContent src = (PowerPointContent)source;
			// A negative LoopTimes cannot reach here, because the source's own setter would have
			// rejected it.
			LoopTimes = src.LoopTimes;
			Host = src.Host;
			OverrideSlideDurations = src.OverrideSlideDurations;
		}
	}
}
