using System;
using System.Xml.Serialization;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Feed content downloaded from a URL, with an optional alternate item, stored as a Guid under
	/// the key "Alternate", and a 15-minute default refresh.
	/// </summary>
	[Serializable]
	public class MixerContent : Content, IUpdatable, IAlternateContentProvider
	{
		#region Constructors
		private const DeploymentBehavior DefaultDeploymentBehavior = DeploymentBehavior.DownloadSource;

		public MixerContent()
			: base(DefaultDeploymentBehavior)
		{
		}
		#endregion Constructors

		private ImageScaleMode _scaleMode = ImageScaleMode.Center;
		private bool _forwardPlayBehaviors = true;

		#region Property DefaultDuration
		/// <summary>
		/// Gets the default duration of this content.
		/// </summary>
		/// <value>As a dynamic content, it is generally drawn for the total length (duration) of the dynamic content.</value>
		[XmlIgnore]
		public override TimeSpan DefaultDuration
		{
			get { return TimeSpan.Zero; }
		}
		#endregion DefaultDuration

		#region Method IsUrlBased
		/// <summary>
		/// Gets a value indicating whether this Content instance uses a URI, either to deploy or run.
		/// </summary>
		/// <returns><see langword="true"/> if this Content instance uses a URI; otherwise, <see langword="false"/>.</returns>
		public override bool IsUrlBased()
		{
			return true;
		}
		#endregion Method IsUrlBased

		#region Property UpdateInterval
		protected override TimeSpan GetDefaultUpdateInterval()
		{
			// Used when no update interval is set explicitly: 15 minutes, so a feed refreshes four
			// times an hour.
			return TimeSpan.FromMinutes(15.0);
		}
		#endregion Property DefaultUpdateInterval

		[ExternalProperty("property_alternateContent", ExternalPropertyAttribute.TabType.Caching, 100, "alternate")]
		public virtual string AlternateContentUniqueId
		{
			get
			{
				Guid value = this.FindContent("Alternate");
				// Guid.Empty means no alternate is set and is reported as null.
				return Guid.Empty == value ? null : value.ToString();
			}

			set
			{
				// The empty-Guid string and null are treated the same, so both clear the
				// alternate; an unchanged value skips SetContent and records no change.
				string newValue = value == Guid.Empty.ToString() ? null : value;
				if (newValue != AlternateContentUniqueId)
				{
					// new Guid throws FormatException for text that is not a valid Guid.
					this.SetContent("Alternate", string.IsNullOrEmpty(newValue) ? Guid.Empty : new Guid(newValue), "Alternate content");
				}
			}
		}

		#region Property FallbackContentUniqueId
		/// <summary>
		/// A XmlIgnored alias for AlternateContentUniqueId
		/// </summary>
		[XmlIgnore]
		public virtual string FallbackContentUniqueId
		{
			get { return this.AlternateContentUniqueId; }
			set { this.AlternateContentUniqueId = value; }
		}
		#endregion

		#region Property ForwardPlayBehaviors
		[ExternalProperty("property_forwardPlayBehaviors", ExternalPropertyAttribute.TabType.Caching, 110, "alternate")]
		public virtual bool ForwardPlayBehaviors
		{
			get
			{
				return this._forwardPlayBehaviors;
			}
			set
			{
				ProcessChange(ref this._forwardPlayBehaviors, value, "Forward play behaviors");
			}
		}

		/// <summary>
		/// A XmlIgnored alias for ForwardPlayBehaviors
		/// </summary>
		[XmlIgnore]
		public virtual bool ForwardFallbackPlayBehaviors
		{
			get { return this.ForwardPlayBehaviors; }
			set { this.ForwardPlayBehaviors = value; }
		}
		#endregion

		[XmlIgnore]
		public virtual ImageScaleMode ScaleMode
		{
			get
			{
				return this._scaleMode;
			}
			set
			{
				ProcessChange(ref this._scaleMode, value, "Scale mode");
			}
		}

		/// <summary>
		/// Gets or sets the "raw" serializable scale mode for deserialization purposes.
		/// </summary>
		/// <see cref="ScaleMode"/>
		/// <value>The "raw" serializable scale mode.</value>
		[XmlElement("ScaleMode")]
		public virtual string SerializableScaleMode
		{
			get
			{
				return this.ScaleMode.ToString();
			}
			set
			{
				// Writes the field directly, so loading is not recorded as a change; unknown text
				// becomes Center.
				this._scaleMode = EnumUtils.Convert(this, value, ImageScaleMode.Center);
			}
		}

		/// <summary>
		/// Copies attribute values from the specified object.
		/// </summary>
		/// <param name="source"></param>
		public override void Assign(object source)
		{
			// Copies the scale mode and ForwardPlayBehaviors beyond the base.
			if (this != source)
			{
				base.Assign(source);
				MixerContent contentToCopyFrom = (MixerContent)source;
				this.ScaleMode = contentToCopyFrom.ScaleMode;
				this.ForwardPlayBehaviors = contentToCopyFrom.ForwardPlayBehaviors;
			}
		}
	}
}
