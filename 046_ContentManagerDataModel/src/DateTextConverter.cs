/*
 * Converts text as a date using a Format string. A static list offers suggested formats, built
 * once from the current culture's date and time patterns plus AdditionalPatterns. Equality and
 * hashing depend on Format alone.
 */
using System;
using System.Collections.Generic;
using ZalvaTro.Base;
using static Logging;
using ContentManager.Util;

namespace ContentManager.DataModel
{
	[ExternalProperty(100)]
	public class DateTextConverter : TextConverter
	{
		private static readonly List<string> _suggestedFormats;

		[ExternalProperty("property_dateFormat")]
		public virtual string Format { get; set; }

		public static IEnumerable<string> SuggestedFormats => _suggestedFormats;

		public static bool HasSuggestedFormat( string format )
		{
			// This is an exact, case-sensitive match against the stored suggestions, which already
			// have 'GMT' replaced.
			return _suggestedFormats.Contains( format );
		}

		public static readonly string[] AdditionalPatterns;

		static DateTextConverter()
		{
			_suggestedFormats = new List<string>();
			AdditionalPatterns = new[] { "dd", "ddd", "dddd", "MMM", "MMMM", "yy", "yyyy", "t", "yyyy'-'MM'-'dd'T'HH':'mm':'ss'Z'" };
			// This runs once, the first time the type is used, so the suggestions reflect whatever
			// culture is current then.
			var formats = new List<string>(System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.GetAllDateTimePatterns());
			formats.AddRange(AdditionalPatterns);

			foreach(var format in formats)
			{
				if (!_suggestedFormats.Contains(format))
				{
					// A literal 'GMT' in a pattern is swapped for the zzz offset specifier before
					// the format is stored.
					var formatWithGMT = format.Replace("'GMT'", "zzz");
					_suggestedFormats.Add(formatWithGMT);
				}

			}
		}

		public override bool Equals( object obj )
		{
			var t = obj as DateTextConverter;
			if( t == null )
			{
				return false;
			}

			if( ReferenceEquals( this, obj ) )
			{
				return true;
			}

			return EqualsHelpers.ObjectEquals(Format, t.Format );
		}

		public override int GetHashCode()
		{
			// XOR with a fixed constant, so only Format affects the hash, matching Equals.
			return 4242 ^ EqualsHelpers.ObjectGetHashCode(Format);
		}

		public override void Assign( object source )
		{
			if( !ReferenceEquals( this, source ) )
			{
				base.Assign( source );
				var input = ( DateTextConverter ) source;
				Format = input.Format;
			}
		}
	}
}
