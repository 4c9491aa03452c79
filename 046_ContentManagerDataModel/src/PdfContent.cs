using System;
using System.Xml.Serialization;

namespace ContentManager.DataModel
{
	/// <summary>
	/// Properties that describe instances of PDF content within playlists.
	/// </summary>
	/// 
	/// <remarks>
	/// PDF Content provides properties that enable instances of the object to represent PDF files
	/// within custom timelines.
	/// Instances are contained within <see cref="Playlist"/> objects,
	/// along with other <see cref="Content"/> instances.
	/// PDF content is identified as UrlBased.
	/// </remarks>
	/// 
	/// <seealso cref="Content"/>
	public class PdfContent : Content, IUpdatable
	{
		/// <summary>
		/// The backing field for <see cref="UsePageDuration"/>.
		/// </summary>
		private bool _usePageDuration;
		
		/// <summary>
		/// The backing field for <see cref="PageDurationTicks"/>.
		/// </summary>
		private long _pageDurationTicks = TimeSpan.Zero.Ticks;

		/// <summary>
		/// Creates a new <see cref="PdfContent"/>.
		/// </summary>
		public PdfContent() : base(DeploymentBehavior.CopySource)
		{
		}

		/// <summary>
		/// Overrides the base to identify this Content as UrlBased.
		/// </summary>
		/// <returns><see langword="true"/> to indicate this is a UrlBased type.</returns>
		public override bool IsUrlBased() { return true; }
		/// <summary>
		/// Gets or sets the value indicating whether the object will use the specified <see cref="PageDuration"/> value or
		/// the metadata from the file to determine the displayed time of each slide.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/summary_by_type/most_property_types/*'/>
		[ExternalProperty("property_usePageDuration", ExternalPropertyAttribute.TabType.General, false, 120, "duration", false, false, false)]
		public virtual bool UsePageDuration
		{
			get
			{
				return _usePageDuration;
			}
			set
			{
				ProcessChange(ref _usePageDuration, value, "Use page duration");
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
		/// Gets or sets the duration of each slide.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/summary_by_type/most_property_types/*'/>
		[XmlIgnore]
		[ExternalProperty("property_pageDuration", ExternalPropertyAttribute.TabType.General, false, 130, "duration", false, false, false)]
		public virtual System.TimeSpan PageDuration
		{
			get
			{
				return System.TimeSpan.FromTicks(this.PageDurationTicks);
			}
			set
			{
				// Duration() stores the absolute value, so a negative span of -5 s is kept as 5 s
				// and ticks are never negative.
				this.PageDurationTicks = value.Duration().Ticks;
			}
		}

		/// <summary>
		/// Gets or sets the duration of each slide as the number of ticks of a <see cref="TimeSpan"/>.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public virtual long PageDurationTicks {
			get {
				return this._pageDurationTicks;
			}
			set {
				// Only this ticks value is serialized, since PageDuration is ignored by
				// XmlSerializer; both routes go through ProcessChange here.
				ProcessChange(ref this._pageDurationTicks, value, "Page duration");
			}
		}
		/// <summary>
		/// Overrides the base to allow the changing of <see cref="PdfContent"/> attributes on an
		/// existing object.
		/// </summary>
		/// 
		/// <include file='CsDocTags.xml' path='doc/remarks_by_default/*'/>
		/// 
		/// <seealso cref="Content.Assign"/>
		public override void Assign (object source)
		{
			if (this == source) return;

			// Base fields are copied first; the cast below throws if the source is not PdfContent,
			// after that partial copy.
			base.Assign(source);
			PdfContent src = (PdfContent)source;
			// Copies through PageDuration, which takes the absolute value; the source ticks are
			// never negative, so the value is unchanged.
			PageDuration = src.PageDuration;
			UsePageDuration = src.UsePageDuration;
		}

	}
}
