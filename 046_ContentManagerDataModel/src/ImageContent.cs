namespace ContentManager.DataModel {
	using System;
	using System.Drawing;
	using ContentManager.Util;
	using ZalvaTro.Contracts;

	/// <summary>Content that represents a static image.</summary>
	public class ImageContent : Content, IUpdatable, IDimensional {
		#region Variables

		/// <summary>Whether or not this is a HTML page</summary>
		private bool _isHtml;

		/// <summary>Default value for <see cref="ScaleMode"/></summary>
		private ImageScaleMode _scaleMode = ImageScaleMode.Center;

		/// <summary>Whether or not to use the clip rectangle</summary>
		private bool _useClipRectangle;

		/// <summary>Backing variable for <see cref="ClipRectangle"/></summary>
		private Rectangle _clipRectangle = Rectangle.Empty;

		/// <summary>Backing variable for <see cref="Metadata"/></summary>
		private MediaMetadata _metadata;
		#endregion

		#region Constructor

		/// <summary>Default constructor</summary>
		public ImageContent() : base(DeploymentBehavior.CopySource) { }

		#endregion

		#region ImageContent Members

		/// <summary>Not relevant.</summary>
		/// <seealso cref="Content.UpdateInterval"/>
		[System.Xml.Serialization.XmlIgnore]
		[ExternalProperty("property_updateInterval")]
		public override TimeSpan UpdateInterval {
			// Overridden only to add XmlIgnore and a different external property attribute. The
			// behaviour stays the same as the base.
			get { return (base.UpdateInterval); }
			set { base.UpdateInterval = value; }
		} // UpdateInterval()

		/// <summary>How the image should be scaled.</summary>
		/// <value>default: ImageScaleMode.Center</value>
		/// <seealso cref="ImageScaleMode "/>
		[ExternalProperty("property_scaleMode", ExternalPropertyAttribute.TabType.General, false, 130, "imageScaling")]
		[System.Xml.Serialization.XmlIgnore]
		public virtual ImageScaleMode ScaleMode {
			get { return (_scaleMode); }
			set { this.ProcessChange(ref _scaleMode, value, "Scale mode"); }
		} // ScaleMode()

		/// <summary>Not intended for anything but DB serialization/deserialization
		///	purposes.
		/// </summary>
		[System.Xml.Serialization.XmlElement("ScaleMode")]
		public virtual string SerializableScaleMode {
			get { return ((ScaleMode).ToString()); }
			// Writes to the field directly and bypasses ProcessChange, so deserializing does not
			// record a change. Text that cannot be converted falls back to Center.
			set { _scaleMode = EnumUtils.Convert<ImageScaleMode>(this, value, ImageScaleMode.Center); }
		} // SerializableScaleMode

		/// <summary>Whether or not to crop the source image.</summary>
		/// <value>default: false</value>
		[ExternalProperty("property_useClipRectangle", ExternalPropertyAttribute.TabType.General, false, 140, "rectangleClipping")]
		public virtual Boolean UseClipRectangle {
			get { return (_useClipRectangle); }
			set { this.ProcessChange(ref _useClipRectangle, value, "Use clip rectangle"); }
		} // UseClipRectangle

		/// <summary>The rectangle to fit the image in.</summary>
		public virtual Rectangle ClipRectangle {
			get { return (_clipRectangle); }
			set { this.ProcessChange(ref _clipRectangle, value, "Clip rectangle", Forms.RectangleToText(value, null, ";")); }
		} // ClipRectangle

		/// <summary>Left position of crop in pixels.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual int ClipX {
			get { return (_clipRectangle.X); }
		} // ClipX

		/// <summary>Top position of crop in pixels.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual int ClipY {
			get { return (_clipRectangle.Y); }
		} // ClipY

		/// <summary>Right position of crop in pixels.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual int ClipWidth {
			// This is the rectangle's width, not a right edge coordinate.
			get { return (_clipRectangle.Width); }
		} // ClipWidth

		/// <summary>Bottom position of crop in pixels.</summary>
		[System.Xml.Serialization.XmlIgnore]
		public virtual int ClipHeight {
			// This is the rectangle's height, not a bottom edge coordinate.
			get { return (_clipRectangle.Height); }
		} // ClipHeight

		/// <summary>Not intended for anything but DB serialization/deserialization
		///	purposes.
		/// </summary>
		[System.Xml.Serialization.XmlIgnore]
		[ExternalProperty("property_clipRectangle", ExternalPropertyAttribute.TabType.General, false, 150, "rectangleClipping")]
		public virtual string SerializableClipRectangle {
			get { return (Forms.RectangleToText(ClipRectangle, I18n.InvariantCulture, ";")); }
			// Writes to the field directly and bypasses change tracking. Its failure behaviour
			// depends on RectangleFromText, unlike the TvContent version, which keeps the old
			// rectangle when parsing fails.
			set { _clipRectangle = Forms.RectangleFromText(value, I18n.InvariantCulture, ";"); }
		} // SerializableClipRectangle

		/// <summary>Whether or not this image is a HTML page.</summary>
		public virtual bool IsHtml {
			get { return _isHtml; }
			set { this.ProcessChange(ref _isHtml, value, "Is HTML"); }
		} // IsHtml()

		/// <summary>
		/// Always reports this content type as URL based.
		/// </summary>
		public override bool IsUrlBased() {
			return true;
		}

		/// <summary>Image metadata.</summary>
		[ExternalProperty("property_mediaMetadata", ExternalPropertyAttribute.TabType.Advanced)]
		public virtual MediaMetadata Metadata {
			get { return (_metadata); }
			set { this.ProcessChange(ref _metadata, value, "Media metadata"); }
		} // Metadata()

		#endregion

		#region Content.Assign Members

		/// <summary>Assigns properties of the content specified to the content.</summary>
		/// <seealso cref="Content.Assign(object)"></seealso>
		public override void Assign(object source) {
			if(!ReferenceEquals(this,source)) {
				base.Assign(source);

				ImageContent image = (ImageContent)source;

				this.IsHtml = image.IsHtml;
				this.ScaleMode = image.ScaleMode;
				this.UseClipRectangle = image.UseClipRectangle;
				this.ClipRectangle = image.ClipRectangle;
				// When cloning, the metadata is copied so that the clone does not share the
				// source's instance. Otherwise both objects refer to the same metadata.
				this.Metadata = (Cloning ? this.Clone(image.Metadata) : image.Metadata);
			} // if
		} // Assign()

		#endregion
	} // ImageContent
} // ContentManager.DataModel
