/*
 * Query value that renders the current time, shifted by Offset and formatted with Format, each
 * time Value() is called. It round-trips through the string "OFFSET:<ticks>FORMAT:<format>", which
 * SerializableValue builds, the string constructor parses and IsDateTime recognises. XML
 * serialization instead stores the offset as OffsetTicks.
 */
using System;
using System.Text.RegularExpressions;
using System.Xml.Serialization;
using ContentManager.Util;
using ZalvaTro.Base;


namespace ContentManager.DataModel
{
	public class DynamicUrlDateTime : DynamicUrlValue
	{
		#region Fields

		private TimeSpan _offset = TimeSpan.Zero;
		private string _format = String.Empty;
		/// <summary>
		/// The pattern is unanchored and greedy: group 1 runs to the last "FORMAT:", so
		/// "OFFSET:36000000000FORMAT:yyyy-MM-dd" gives 36000000000 ticks (one hour) and the format
		/// "yyyy-MM-dd".
		/// </summary>
		private static readonly Regex SerializedFormRegEx = new Regex("OFFSET:(.*)FORMAT:(.*)");

		#endregion

		#region Construction

		public DynamicUrlDateTime()
		{
		}

		public DynamicUrlDateTime(string serializedValue)
		{
			//  OFFSET:924342423FORMAT:MM-dd-yyyy
			Match parseResults = SerializedFormRegEx.Match(serializedValue);
			if (parseResults.Groups.Count > 1) //  0=full match, n = group#
			{
                var defaultOffsetTicks = TimeSpan.Zero.Ticks;
                // A non-numeric offset falls back to zero ticks rather than failing.
                if (!long.TryParse(parseResults.Groups[1].Value, out var offsetTicks))
                {
                    offsetTicks = defaultOffsetTicks;
                }
				//  Empty format is okay.  Therefore we allow whatever is returned
				OffsetTicks = offsetTicks;
				Format = parseResults.Groups[2].Value;
			}
		}

		public override string SerializableValue()
		{
			return "OFFSET:" + OffsetTicks.ToString() + "FORMAT:" + Format;
		}

		public static bool IsDateTime(string maybeDateTime)
		{
			return SerializedFormRegEx.IsMatch(maybeDateTime);
		}


		#endregion

		#region Properties

		[XmlIgnore]
		[ExternalProperty("property_dateOffset")]
		public virtual TimeSpan Offset
		{
			get => _offset;
			set => _offset = value;
		}

		[XmlElement("Offset")]
		public virtual long OffsetTicks
		{
			get => Offset.Ticks;
			set => Offset = TimeSpan.FromTicks(value);
		}

		[ExternalProperty("property_dateFormat")]
		public virtual string Format
		{
			get => _format;
			set => _format = value;
		}

		#endregion

		#region DynamicUrlValue Members

		public override string Value()
		{
			var val = String.Empty;
			// Example: an Offset of minus one day with Format "yyyyMMdd" yields the previous day's
			// date, read from TimeSource.Current.Now.
			var net = TimeSource.Current.Now + this.Offset;
			try
			{
				val = net.ToString(this.Format);
			}
			catch (FormatException)
			{
				//  An invalid format yields an empty value.
			}
			return val;
		}

		public override string ToString()
		{
			return "[" + this.Format + "]";
		}

		/// <summary>
		/// Not static, because the rendered text changes with the clock.
		/// </summary>
		public override bool IsStatic => false;

        public override void Assign(object source)
		{
            if (ReferenceEquals(this, source))
                return;

			base.Assign(source);
			DynamicUrlDateTime that = (DynamicUrlDateTime)source;

			this.Format = that.Format;
			this.Offset = that.Offset;
		}

		/// <summary>
		/// Equality uses Format, compared case-sensitively, and Offset; GetHashCode hashes the same
		/// two values.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (!(obj is DynamicUrlDateTime)) return false;
			DynamicUrlDateTime that = (DynamicUrlDateTime)obj;
			return (this.Format == that.Format && this.Offset == that.Offset);
		}

		public override int GetHashCode()
		{
            var fmtHash = HashHelper.GetDeterministicHashCode(this.Format);
			return HashHelper.GetHashCode(fmtHash, this.Offset);
		}
		#endregion		
	}
}
