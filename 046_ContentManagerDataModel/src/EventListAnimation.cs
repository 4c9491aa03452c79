/*
 * Holds the highlight-bands animation settings of an event list: an on/off switch, an interactive
 * flag and two millisecond timings. The timings default to 2000 and 5000 and reject anything below
 * 1000. Equals, GetHashCode and Assign cover only these four settings, while Id and
 * EventListContent are kept out of XML and out of comparison and copying.
 */
using System;

namespace ContentManager.DataModel
{
	[Serializable]
	public class EventListAnimation : BaseLevel
	{
		private string _id = null;
		private EventListContent _eventListContent = null;
		private bool _highlightBands = false;
		private int _hightlightBandsTimeout = 2000;
		private int _highlightBandsInterval = 5000;
		private bool _highlightBandsInteractive = false;

		[System.Xml.Serialization.XmlIgnore]
		public override bool NameSpecified => false;

		[System.Xml.Serialization.XmlIgnore]
		public virtual string Id
		{
			get { return _id; }
			set { _id = value; }
		}

		[System.Xml.Serialization.XmlIgnore]
		public virtual EventListContent EventListContent
		{
			get { return _eventListContent; }
			set { _eventListContent = value; }
		}

		[ExternalProperty("property_highlightBands")]
		public virtual bool HighlightBands
		{
			get { return _highlightBands; }
			set { _highlightBands = value; }
		}

		[ExternalProperty("property_highlightBandsTimeout")]
		public virtual int HighlightBandsTimeout
		{
			get { return _hightlightBandsTimeout; }
			set
			{
				// Values below 1000 throw, and the stored timeout is left unchanged, so 999 fails
				// while 1000 is accepted.
				if ( value < 1000 )
				{
					throw new ArgumentException($"The interval must be at least one second long.");
				}
				_hightlightBandsTimeout = value;
			}
		}

		[ExternalProperty("property_highlightBandsInterval")]
		public virtual int HighlightBandsInterval
		{
			get { return _highlightBandsInterval; }
			set
			{
				// Same lower bound as the timeout: at least 1000, or an ArgumentException leaves
				// the old value in place.
				if ( value < 1000 )
				{
					throw new ArgumentException($"The interval must be at least one second long.");
				}
				_highlightBandsInterval = value;
			}
		}

		[ExternalProperty("property_highlightBandsInteractive")]
		public virtual bool HighlightBandsInteractive
		{
			get { return _highlightBandsInteractive; }
			set { _highlightBandsInteractive = value; }
		}

		public override string ToString()
		{
			// For example, enabled and interactive gives "Highlight Bands; Interactive: True",
			// while disabled always gives "None".
			return HighlightBands ? $"Highlight Bands; Interactive: {HighlightBandsInteractive}"
								  : "None";
		}

		public override bool Equals(object obj)
		{
			EventListAnimation anim = obj as EventListAnimation;
			if ( anim == null )
			{
				return false;
			}

			if ( this == obj )
			{
				return true;
			}

			// Id and EventListContent are not compared, so two animations that differ only in
			// those fields are equal.
			return HighlightBands == anim.HighlightBands &&
				   HighlightBandsInteractive == anim.HighlightBandsInteractive &&
				   HighlightBandsInterval == anim.HighlightBandsInterval &&
				   HighlightBandsTimeout == anim.HighlightBandsTimeout;
		}

		public override int GetHashCode()
		{
			return HighlightBands.GetHashCode() ^
				   HighlightBandsInteractive.GetHashCode() ^
				   HighlightBandsInterval.GetHashCode() ^
				   HighlightBandsTimeout.GetHashCode();
		}

		public override void Assign(object source)
		{
			if ( this != source )
			{
				base.Assign(source);
				var src = (EventListAnimation)source;
				HighlightBands = src.HighlightBands;
				// Both timing setters validate again here, which cannot fail for values already
				// held by a valid source.
				HighlightBandsTimeout = src.HighlightBandsTimeout;
				HighlightBandsInterval = src.HighlightBandsInterval;
				HighlightBandsInteractive = src.HighlightBandsInteractive;
			}
		}
	}
}
