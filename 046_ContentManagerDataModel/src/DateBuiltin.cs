/*
 * Marks a field as filled with a date, shifted by Offset. Equality, hashing and Assign use only
 * that offset.
 */
using System;
using ZalvaTro.Base;

namespace ContentManager.DataModel
{
	public class DateBuiltin : FieldDataBuiltin
	{
		private TimeSpan _offset = TimeSpan.Zero;

		[System.Xml.Serialization.XmlIgnore]
		public virtual TimeSpan Offset
		{
			get => _offset;
			set => _offset = value;
		}


		/// <summary>
		/// The TimeSpan is excluded from XML and stored as its tick count under the element
		/// "Offset". For example, one hour becomes 36000000000.
		/// </summary>
		[System.Xml.Serialization.XmlElement("Offset")]
		[ExternalProperty("property_timeOffset")]
		public virtual long OffsetTicks
		{
			get { return Offset.Ticks; }
			set { Offset = TimeSpan.FromTicks( value ); }
		}

		public override bool Equals(object obj)
		{
			if (!(obj is DateBuiltin b))
			{
				return false;
			}

			if (ReferenceEquals(this, obj))
			{
				return true;
			}

			return Offset.Equals( b.Offset );
		}

		public override int GetHashCode()
		{
			return Offset.GetHashCode();
		}

		public override void Assign(object source)
		{
			if (!ReferenceEquals(this, source))
			{
				base.Assign(source);
				var input = (DateBuiltin)source;
				Offset = input.Offset;
			}
		}


		public override string Description
		{
			get { return "Date built-in"; }
		}
	}
}
