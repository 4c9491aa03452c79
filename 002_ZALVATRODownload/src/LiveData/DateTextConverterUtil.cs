using System;
using System.Globalization;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using static Logging;
using ContentManager.Util;

namespace ZalvaTro.Download.LiveData
{
	public static class DateTextConverterUtil
	{
		/// <summary>
		/// Returns the DateTime by the given text; throws a FormatException on error.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="allowCasual"></param>
		/// <param name="context">I know this is kind of icky but it's the least archi-icky soltion I could come up with.  Any date parsing calls within Download/Playout should have this
		/// parameter filled in, even if our cultural date parsing doesn't change for context.</param>
		/// <returns></returns>
		public static DateTime Parse(String text, bool allowCasual, IPlayerContext context)
		{
			if (!TryParse(text, allowCasual, context, out var dt))
			{
				throw new FormatException("Unrecognized DateTime format");
			}
			return dt;
		}

		/// <summary>
		/// Tries month names, then day names, then fixed phrases. With no context this always
		/// fails, even when a now value is supplied.
		/// </summary>
		private static bool TryParseCasual(string text, IPlayerContext context, DateTime? nowParameter, out DateTime result)
		{
			if (context == null)
			{
				result = DateTime.MinValue;
				return false;
			}
			text = text.Trim();

			bool parsed;
		    result = nowParameter ?? context.TimeSource.Now;

            int index = MonthIndex(text);
			if (0 <= index && index < 12)
			{
				// A month name gives the 1st of that month in the year of now. It can therefore
				// fall before now.
				result = new DateTime(result.Year, index + 1, 1);
				parsed = true;
			}
			else
			{
				index = DayIndex(text);
				if (index >= 0)
				{
					// A day name gives the next such day, counting today. For example, on
					// Wednesday (3) "Monday" (1) gives diff -2+7=5 days ahead, with the time cut
					// to midnight.
					int day = (int)result.DayOfWeek;
					int diff = index - day;
					if (diff < 0)
						diff += 7;
					result = result.AddDays(diff).Date;
					parsed = true;
				}
				else
				{
					parsed = TryParseReallyCasual(text, result, out result);
				}
			}
			return parsed;
		}

		/// <summary>
		/// Genitive names are checked before nominative ones. Index 12 is the empty 13th slot in
		/// the culture arrays, so it counts as no match.
		/// </summary>
		private static int MonthIndex(string text)
		{
			int index = Array.FindIndex(DateTimeFormatInfo.CurrentInfo.MonthGenitiveNames, test => string.Compare(text, test, true) == 0);
			if (index < 0)
				index = Array.FindIndex(DateTimeFormatInfo.CurrentInfo.MonthNames, test => string.Compare(text, test, true) == 0);
			if (index >= 12)
				index = -1;
			return index;
		}

		private static int DayIndex(string text)
		{
			int index = Array.FindIndex(DateTimeFormatInfo.CurrentInfo.DayNames,
				test => string.Compare(text, test, true) == 0);
			return index;
		}

		private static string DateTimeToString(this DateTextConverter dtc, DateTime dt, IFormatProvider provider)
		{
			return provider != null ? dt.ToString(dtc.Format, provider) : dt.ToString(dtc.Format);
		}

		/// <summary>
		/// Fixed English phrases, matched without case, with common misspellings of "tomorrow"
		/// accepted. Month and year phrases give the first day of that period.
		/// </summary>
		private static bool TryParseReallyCasual(string text, DateTime now, out DateTime result)
		{
			bool bCasualSuccess = true;
			text = text.Trim();

			if (string.Compare("now", text, true) == 0)
				result = now;
			else if (string.Compare("yesterday", text, true) == 0)
				result = now.AddDays(-1).Date;
			else if (string.Compare("today", text, true) == 0)
				result = now.Date;
			else if (string.Compare("tomorrow", text, true) == 0 ||
				string.Compare("tommorrow", text, true) == 0 ||
				string.Compare("tommorow", text, true) == 0 ||
				string.Compare("tomorow", text, true) == 0)
				result = now.AddDays(1).Date;
			else if (string.Compare("previous month", text, true) == 0 ||
				string.Compare("last month", text, true) == 0)
			{
				DateTime month = new DateTime(now.Year, now.Month, 1);
				result = month.AddMonths(-1).Date;
			}
			else if (string.Compare("this month", text, true) == 0 ||
				string.Compare("current month", text, true) == 0)
			{
				result = new DateTime(now.Year, now.Month, 1);
			}
			else if (string.Compare("next month", text, true) == 0)
			{
				DateTime month = new DateTime(now.Year, now.Month, 1);
				result = month.AddMonths(1).Date;
			}
			else if (string.Compare("previous year", text, true) == 0 ||
				string.Compare("last year", text, true) == 0)
			{
				result = new DateTime(now.Year - 1, 1, 1);
			}
			else if (string.Compare("this year", text, true) == 0 ||
				string.Compare("current year", text, true) == 0)
			{
				result = new DateTime(now.Year, 1, 1);
			}
			else if (string.Compare("next year", text, true) == 0)
			{
				result = new DateTime(now.Year + 1, 1, 1);
			}

			else
			{
				bCasualSuccess = false;
				result = DateTime.MinValue;
			}

			return bCasualSuccess;
		}

		public static bool TryParse(String text, bool allowCasual, IPlayerContext context, out DateTime result)
		{
			return TryParse(text, allowCasual, null, context, out result);
		}

		/// <summary>
		/// Tries the culture's parser first, then W3C date format, then casual words only if
		/// allowed. Null or empty text always returns false.
		/// </summary>
		public static bool TryParse(String text, bool allowCasual, DateTime? now, IPlayerContext context, out DateTime result)
		{
			if (string.IsNullOrEmpty(text))
			{
				result = DateTime.MinValue;
				return false;
			}

			var formatProvider = context?.FormatProvider;
			// The context's provider is cast to DateTimeFormatInfo, so a provider that returns a
			// different format type would throw here.
			var dateTimeFormat = formatProvider == null
				? DateTimeFormatInfo.CurrentInfo
				: (DateTimeFormatInfo)formatProvider.GetFormat(typeof(DateTimeFormatInfo));

			if (DateTime.TryParse(text, dateTimeFormat,  DateTimeStyles.NoCurrentDateDefault, out result))
			{
				// With NoCurrentDateDefault, text holding only a time parses to 0001-01-01, so
				// today's date is added. Korean, Chinese or Japanese year and month markers keep
				// the parsed date instead.
				if (!text.Contains("年") && !text.Contains("月")
					&& !text.Contains("년") && !text.Contains("월")
				    && context != null && result.Year == 1 && result.Month == 1 && result.Day == 1)
				{
					//Havent contain 년/월 or 年/月 and result year is 1 and only time defined. We will have to add current date to its.
					//Year means 1 in this "nuance".
					result = context.TimeSource.Now.Date + result.TimeOfDay;
				}

				return true;
			}
			else if (W3CDateTime.TryParse(text, out var w3cdt))
			{
				result = w3cdt.Local;
				return true;
			}
			else if (allowCasual && TryParseCasual(text, context, now, out result))
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Returns the string when passed to the CDT datetime converter,
		/// returns the converted text.  If the conversion did not work (either a parse
		/// error or an empty string), returns the original text.
		/// </summary>
		public static string ConvertedOverride(this DateTextConverter dtc, string text, IPlayerContext context)
		{
			if (String.IsNullOrEmpty(text))
				return String.Empty;

			string result = text;
			// Casual words are always allowed here. context.FormatProvider is dereferenced, so a
			// null context throws when parsing succeeds.
			if (TryParse(text, true, context, out DateTime dt))
				result = dtc.DateTimeToString(dt, context.FormatProvider);
			else
				Logger.Warn("Unable to format date as the text \"" + text + "\" was not recognized as a valid date.");

			return result;
		}

		/// <summary>
		/// Attempts to convert a date/time into the format specified in the given datetime converter.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="allowCasual"></param>
		/// <param name="dtc">The datetime converter to use.</param>
		/// <param name="context">Cultural context.</param>
		/// <param name="convertedText">The converted date on success.</param>
		/// <returns>True if the conversion succeeded.</returns>
		public static bool TryConvert(this DateTextConverter dtc, string text, bool allowCasual, IPlayerContext context, out string convertedText)
		{
			if (!TryParse(text, allowCasual, context, out DateTime dt))
			{
				convertedText = null;
				return false;
			}

			// A format string that fails gives false and an error log, not an exception.
			try
			{
				convertedText = dtc.DateTimeToString(dt, context.FormatProvider);
				return true;
			}
			catch (Exception e)
			{
				Logger.Error("Unexpected exception.", e);
				convertedText = null;
				return false;
			}
		}
	}
}
