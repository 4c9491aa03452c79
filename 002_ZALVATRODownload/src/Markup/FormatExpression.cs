/*
 * Applies one text transformation to a value coming from live data: URL or HTML encoding and
 * decoding, trimming, case change, substring, number or date formatting, or a regex replacement. A
 * static factory picks the transformation and stores only the settings that transformation needs.
 * Value then switches on the stored kind and either transforms the text inline or hands it to a
 * helper. Instances are immutable after construction, so one can be reused across many calls.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using ZalvaTro.Download.LiveData;
using ContentManager.DataModel;

namespace ZalvaTro.Download.Markup
{
	public class FormatExpression
	{
		/// <summary>
		/// Set once by the factory. Only the fields for this kind are assigned; the others keep
		/// their defaults (null or 0).
		/// </summary>
		private FormatExpressionType ExpressionType { get; }
		private readonly string _numFormat;
        private readonly DateTextConverter _dateTextConverter;
		private readonly Regex _regex;
		private readonly string _regexReplacement;
		private readonly int _midStartIndex;
		private readonly int _midLength;

        private FormatExpression(FormatExpressionType expressionType)
        {
            this.ExpressionType = expressionType;
        }

        public static FormatExpression CreateEncode()
        {
            return new FormatExpression(FormatExpressionType.Encode);
        }

        public static FormatExpression CreateDecode()
        {
            return new FormatExpression(FormatExpressionType.Decode);
        }

        public static FormatExpression CreateHtmlEncode()
        {
            return new FormatExpression(FormatExpressionType.HtmlEncode);
        }

        public static FormatExpression CreateHtmlDecode()
        {
            return new FormatExpression(FormatExpressionType.HtmlDecode);
        }

        public static FormatExpression CreateTrim()
        {
            return new FormatExpression(FormatExpressionType.Trim);
        }


        public static FormatExpression CreateLower()
        {
            return new FormatExpression(FormatExpressionType.Lower);
        }

        public static FormatExpression CreateUpper()
        {
            return new FormatExpression(FormatExpressionType.Upper);
        }


        public static FormatExpression CreateNum(string numFormat)
        {
            return new FormatExpression(numFormat);
        }

        private FormatExpression(string numFormat)
            : this(FormatExpressionType.Num)
        {
            _numFormat = numFormat;
        }


        public static FormatExpression CreateDate(string dateFormat)
        {
            var dtc = new DateTextConverter
            {
                Format = dateFormat
            };
            return new FormatExpression(dtc);
        }

        private FormatExpression(DateTextConverter dtc)
            : this(FormatExpressionType.Date)
        {
            _dateTextConverter = dtc;
        }


        public static FormatExpression CreateRegex(Regex regex, string replacement)
        {
            return new FormatExpression(regex, replacement);
        }

        private FormatExpression(Regex regex, string replacement)
            : this(FormatExpressionType.Regex)
        {
            _regex = regex;
            _regexReplacement = replacement;
        }


        public static FormatExpression CreateMid(int startIndex)
        {
            return new FormatExpression(startIndex);
        }

        public static FormatExpression CreateMid(int startIndex, int length)
        {
            return new FormatExpression(startIndex, length);
        }

        /// <summary>
        /// The private constructors differ only by parameter types (string, DateTextConverter,
        /// Regex plus string, int), and that difference is what lets each factory reach its own
        /// variant. Each one chains to the kind-only constructor. A midLength of -1 means "to the
        /// end of the text".
        /// </summary>
        private FormatExpression(int midStartIndex, int midLength = -1)
            : this(FormatExpressionType.Mid)
        {
            _midStartIndex = midStartIndex;
            _midLength = midLength;
        }


        /// <summary>
        /// Only the Date kind reads container. Trim, Mid, Lower and Upper dereference text
        /// directly, so text must not be null for them.
        /// </summary>
        public string Value(string text, LiveDataContainer container)
        {
            string value;

            switch (this.ExpressionType)
            {
                case FormatExpressionType.Encode:
                    value = Uri.EscapeDataString(text);
                    break;
                case FormatExpressionType.Decode:
                    value = Uri.UnescapeDataString(text);
                    break;
                case FormatExpressionType.HtmlEncode:
                    value = WebUtility.HtmlEncode(text);
                    break;
                case FormatExpressionType.HtmlDecode:
                    value = WebUtility.HtmlDecode(text);
                    break;
                case FormatExpressionType.Trim:
                    value = text.Trim();
                    break;
                case FormatExpressionType.Mid:
                    value = MidValue(text);
                    break;
                case FormatExpressionType.Lower:
                    value = text.ToLowerInvariant();
                    break;
                case FormatExpressionType.Upper:
                    value = text.ToUpperInvariant();
                    break;
                case FormatExpressionType.Num:
                    value = NumValue(text);
                    break;
                case FormatExpressionType.Regex:
                    value = RegexValue(text);
                    break;
                case FormatExpressionType.Date:
                    value = DateValue(text, container);
                    break;
                default:
                    // Reached only by a kind that has no case above.
                    throw new InvalidOperationException("FormatExpressionComponent: Unexpected ExpressionType: " + this.ExpressionType.ToString());
            }

            return value;
        }


        private string DateValue(string text, LiveDataContainer container)
        {
            string convertedText;
                   
            // Casual date words are accepted; a text that does not convert falls back to the raw
            // text below.
            if (DateTextConverterUtil.TryConvert
                    (
                    _dateTextConverter,
                    text,
                    allowCasual: true,
                    context: container.Context,
                    out convertedText
                    )
                )
            {
                return convertedText;
            }

            return text;
        }

		private string RegexValue(string text)
		{
			// Every match is replaced, not just the first. Group references such as $1 in the
			// replacement are expanded by Regex.Replace.
			return _regex.Replace(text, _regexReplacement);
		}

		private string NumValue(string text)
		{
            // TryParse and the ToString below both use the current culture. Text that is not a
            // number passes through unchanged. For example, with format "0.00" in a culture that
            // uses '.' as the decimal separator, "3.14159" becomes "3.14", while "abc" stays
            // "abc".
            if (!double.TryParse(text, out double asNum))
            {
                return text;
            }

			return asNum.ToString(_numFormat);
		}

		private string MidValue(string text)
		{
            try
            {
				// The -1 default from CreateMid(startIndex) selects the one-argument Substring
				// below. For "abcdef", start 2 with length 3 gives "cde", and start 2 alone gives
				// "cdef".
				if (_midLength >= 0)
				{
					return text.Substring(_midStartIndex, _midLength);
				}

                return text.Substring(_midStartIndex);
			}
            catch (ArgumentOutOfRangeException)
            {
                // An out-of-range start or length yields an empty string rather than a truncated
                // one. For "abcdef", start 4 with length 5 returns "", not "ef", and start 10 also
                // returns "".
                return String.Empty;
            }
		}
	}
}
