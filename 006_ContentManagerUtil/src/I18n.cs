/*
 * Culture-tolerant number parsing used by the other helpers. Unless a provider is given, text is
 * tried against the culture that was current when the class initialized, then en-US, then the
 * invariant culture, and the first success wins. Try methods report failure with false, and Parse
 * methods throw only after all three cultures fail.
 */
using System;
using System.Globalization;


namespace ContentManager.Util
{
	// NOTE: cannot inherit from static classes such as Util.Forms
	public static class I18n
	{
		public static readonly CultureInfo InvariantCulture = System.Globalization.CultureInfo.InvariantCulture;
		/// <summary>
		/// Captured once at type initialization, so later changes to CurrentCulture are not seen
		/// here.
		/// </summary>
		public static readonly CultureInfo LocalCulture = System.Globalization.CultureInfo.CurrentCulture;
		

		public static bool TryParseDouble(string text, out double value)
		{
			// NOTE: try all the supported cultures, one at a time.
			const NumberStyles style = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign 
				| NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite
				| NumberStyles.AllowExponent;
			// A string the local culture accepts is never retried, so under a culture that uses
			// '.' as its group separator, AllowThousands lets "1.5" read as 15 before en-US is
			// tried.
			return (Double.TryParse(text, style, LocalCulture, out value) 
				|| Double.TryParse(text, style, UsCulture, out value)
				|| Double.TryParse(text, style, InvariantCulture, out value));
		}
		
		
		public static bool TryParseFloat(string text, out float value)
		{
			// NOTE: try all the supported cultures, one at a time.
			const NumberStyles style = NumberStyles.AllowDecimalPoint | NumberStyles.AllowLeadingSign 
				| NumberStyles.AllowLeadingWhite | NumberStyles.AllowThousands | NumberStyles.AllowTrailingWhite
				| NumberStyles.AllowExponent;
			return (Single.TryParse(text, style, LocalCulture, out value) 
				|| Single.TryParse(text, style, UsCulture, out value)
				|| Single.TryParse(text, style, InvariantCulture, out value));
		}
		
		
		public static float ParseFloat(string text)
		{
			// Only FormatException moves on to the next culture; an OverflowException, or an
			// ArgumentNullException for null text, leaves at once.
			float result =0;
			try {
				result = Single.Parse(text, LocalCulture);
			} catch (FormatException) {
				try {
					result = Single.Parse(text, UsCulture);
				} catch (FormatException) {
					try {
						result = Single.Parse(text, InvariantCulture);
					} catch (FormatException) {
						throw new FormatException("Unable to parse floating point number from text \""
						                           + text + "\" using standard culture plus \"" + LocalCulture 
						                           + "\".");
					}
				}
			}
			return result;
		}
		
		
		public static bool TryParseInt(string text, out int value)
		{
			return TryParseInt(text, null, out value);
		}
		
		
		public static bool TryParseInt(string text, IFormatProvider numberFormat,
		                               out int value)
		{
			// With a provider, only that culture is tried. NumberStyles.Integer allows surrounding
			// white space and a leading sign but no group separators, so "1,000" fails in every
			// culture.
			if (numberFormat != null) {
				return int.TryParse(text, NumberStyles.Integer, numberFormat, out value);
			} else {
				return int.TryParse(text, NumberStyles.Integer, LocalCulture, out value)
					|| int.TryParse(text, NumberStyles.Integer, UsCulture, out value)
					|| int.TryParse(text, NumberStyles.Integer, InvariantCulture, out value);
			}
		}
		
		
		public static int ParseInt(string text, IFormatProvider numberFormat)
		{
			// A null provider switches to the three-culture fallback; otherwise int.Parse throws
			// on its own.
			if (numberFormat == null) {
				return ParseInt(text);
			}
			return int.Parse(text, numberFormat);
		}
		
		
		public static int ParseInt(string text)
		{
			int result = 0;
			try {
				result = int.Parse(text, LocalCulture);
			} catch (FormatException) {
				try {
					result = int.Parse(text, UsCulture);
				} catch (FormatException) {
					try {
						result = int.Parse(text, InvariantCulture);
					} catch (FormatException) {
						// NOTE: no string format
						throw new FormatException("Unable to parse integer from text \"" + text 
						                           + "\" using standard culture plus \"" + LocalCulture 
						                           + "\".");
					}
				}
			}
			
			return result;
		}
		
		/// <summary>
		/// Static field initializers run before any method here, so this field is set before the
		/// parsers use it even though it is declared last.
		/// </summary>
		public static readonly CultureInfo UsCulture = CultureInfo.CreateSpecificCulture("en-US");
	}
}
