/*
 * Configures event-list content for a control panel. Construction gives it a free-form layout. It
 * reports that it needs no duration and is not URL based. Most inherited settings are overridden
 * only to attach XmlIgnore, so their values pass straight through to the base but are left out of
 * this type's XML.
 */
using System;
using System.CodeDom;
using System.ComponentModel;
using System.Xml.Serialization;
using ContentManager.DataModel.Security;

namespace ContentManager.DataModel
{
	[Serializable]
	public class ControlPanelContent : EventListContent
	{
		public ControlPanelContent()
		{
			// Every new instance starts with a free-form layout whose TitleHeight is 100.
			Layout = new FreeFormEventListLayout { TitleHeight = 100 };
		}

		public override bool RequiresDuration()
		{
			return false;
		}

		// ControlPanel is not URL based, set default to false to avoid weird errors in edit screen
		public override bool IsUrlBased()
		{
			return false;
		}

		/// <summary>
		/// This and the overrides below add no logic. Each one only adds XmlIgnore to the inherited
		/// property, so it is not written to or read from XML for this type.
		/// </summary>
		[XmlIgnore]
		public override DynamicUrl DynamicUrl
		{
			get { return base.DynamicUrl; }
			set { base.DynamicUrl = value; }
		}

		[XmlIgnore]
		public override string AlternateContentUniqueId
		{
			get { return base.AlternateContentUniqueId; }
			set { base.AlternateContentUniqueId = value; }
		}

        [XmlIgnore]
		public override bool ForwardPlayBehaviors
		{
			get { return base.ForwardPlayBehaviors; }
			set { base.ForwardPlayBehaviors = value; }
		}

        [XmlIgnore]
		public override string FallbackContentUniqueId
		{
			// The fallback id is an alias of AlternateContentUniqueId. Setting either one changes
			// both.
			get { return AlternateContentUniqueId; }
			set { AlternateContentUniqueId = value; }
		}

        [XmlIgnore]
		public override TimeSpan StaleDuration
		{
			get { return base.StaleDuration; }
			set { base.StaleDuration = value; }
		}

        /// <summary>
        /// Browsable(false) also hides the tick-count form of StaleDuration from property grids.
        /// </summary>
        [Browsable( false )]
        [XmlIgnore]
		public override long StaleDurationTicks
		{
			get { return base.StaleDurationTicks; }
			set { base.StaleDurationTicks = value; }
		}

        [XmlIgnore]
		public override bool ForwardFallbackPlayBehaviors
		{
			// An alias of ForwardPlayBehaviors, so the two flags can never differ.
			get { return ForwardPlayBehaviors; }
			set { ForwardPlayBehaviors = value; }
		}

        [XmlIgnore]
		public override bool UsePageDuration
		{
			get { return base.UsePageDuration; }
			set { base.UsePageDuration = value; }
		}

        [XmlIgnore]
		public override TimeSpan PageDuration
		{
			get { return base.PageDuration; }
			set { base.PageDuration = value; }
		}

        [XmlIgnore]
		public override string PageDurationVariableName
		{
			get { return base.PageDurationVariableName; }
			set { base.PageDurationVariableName = value; }
		}

        [XmlIgnore]
		public override bool PaginateOnHorizontalSwipe
		{
			get { return base.PaginateOnHorizontalSwipe; }
			set { base.PaginateOnHorizontalSwipe = value; }
		}

        [XmlIgnore]
		public override bool PaginateOnVerticalSwipe
		{
			get { return base.PaginateOnVerticalSwipe; }
			set { base.PaginateOnVerticalSwipe = value; }
		}

        [XmlIgnore]
		public override PagingType PagingStyle
		{
			get { return base.PagingStyle; }
			set { base.PagingStyle = value; }
		}

        [XmlIgnore]
		public override bool IsPaginationContinuous
		{
			get { return base.IsPaginationContinuous; }
			set { base.IsPaginationContinuous = value; }
		}

        [XmlIgnore]
		public override TimeSpan UpdateInterval
		{
			get { return base.UpdateInterval; }
			set { base.UpdateInterval = value; }
		}

        [XmlIgnore]
		public override DataFormat DataFormat
		{
			get { return base.DataFormat; }
			set { base.DataFormat = value; }
		}


		/// <summary>
		/// There are no fields of its own, so copying is left entirely to the base.
		/// </summary>
		public override void Assign( object source )
		{
			if (!ReferenceEquals(this, source))
				base.Assign( source );
		}
	}
}
