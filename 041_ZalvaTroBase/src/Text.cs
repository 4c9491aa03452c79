/*
 * Static string helpers that map Perl-style option letters to RegexOptions, detect a word's letter
 * case and reapply it to other text, strip quotes, normalise line breaks, compare strings,
 * hex-encode bytes, cut messages at a marker, join items as a readable list, and split text while
 * keeping separators. WordCaseState and ApplyCaseState pair through the nested CaseState enum. The
 * public SplitRetainSeparators builds on the private overload's capture-group pattern.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalvaTro.Base;

public static class Text {
	#region Public Methods

	/// <summary>
	/// Each character adds at most one flag and flags are ORed, so repeats are harmless; unknown
	/// letters only log a warning, so "ix" yields IgnoreCase alone.
	/// </summary>
	public static RegexOptions PerlStyleRegexOptions(string optionsText) {
		var options = RegexOptions.None;

		// There are more options in Perl (and Ruby); we'll only support the basic ones
		foreach (var optionChar in optionsText) {
			switch (optionChar) {
				case 'i':
					options |= RegexOptions.IgnoreCase;
					break;

				case 's': // In Perl, this means "treat all lines as one line"
					options |= RegexOptions.Singleline;
					break;

				case 'm': // In Perl, this means "handle each line by itself"
					options |= RegexOptions.Multiline;
					break;

				default:
					Logging.Logger.Warn($"Didn't understand regex option '{optionChar}'; ignoring");
					break;
			}
		}

		return options;
	}

	/// <summary>
	/// The first letter sets the first case, and later letters are checked against the second
	/// letter's case; non-letters are skipped. Null or letterless input gives Mixed. Examples:
	/// "Hello" gives FirstUpper, "hELLO" gives Mixed, "A" gives AllUpper, "a1" gives AllLower.
	/// </summary>
	public static CaseState WordCaseState(string? word) {
		var ret = CaseState.Mixed;

		if (word != null) {
			var chars = word.Trim().ToCharArray();

			bool? first = null;
			int index = 0;

			while (index < chars.Length) {
				char ch = chars[index++];

				if (char.IsLetter(ch)) {
					first = char.IsUpper(ch);
					break;
				}
			}

			if (first != null) {
				CaseState? following = null;

				while (index < chars.Length) {
					char ch = chars[index++];

					if (!char.IsLetter(ch)) {
						continue;
					}

					bool upper = char.IsUpper(ch);

					// Once the second letter fixes the expected case, any letter that differs
					// makes the result Mixed and ends the scan.
					if (following != null) {
						if (!(
							(following == CaseState.AllUpper && upper) ||
							(following == CaseState.AllLower && !upper)
						)) {
							following = CaseState.Mixed;
							break;
						}

						continue;
					}

					following = upper switch {
						false => CaseState.AllLower,
						true  => CaseState.AllUpper
					};
				}

				if (following != null) {
					ret = following switch {
						CaseState.AllLower => first.Value
							? CaseState.FirstUpper : CaseState.AllLower,

						CaseState.AllUpper => first.Value
							? CaseState.AllUpper : CaseState.Mixed,

						_ => CaseState.Mixed
					};
				} else {
					ret = first.Value
						? CaseState.AllUpper : CaseState.AllLower;
				}
			}
		}

		return ret;
	}

	public static string? ApplyCaseState(
		string? s,
		CaseState caseState
	) {
		if (s == null) {
			return null;
		}

		switch (caseState) {
			case CaseState.Mixed: {
				return s;
			}

			case CaseState.AllLower: {
				return s.ToLower();
			}

			case CaseState.AllUpper: {
				return s.ToUpper();
			}

			// FirstUpper: the first letter is uppercased and every later letter lowercased, with
			// non-letters left alone, so "hELLO wORLD" becomes "Hello world".
			default: {
				var first = false;
				var chars = s.ToCharArray();

				for (var i = 0; i < chars.Length; i++) {
					var ch = chars[i];

					if (!char.IsLetter(ch)) {
						continue;
					}

					if (first) {
						chars[i] = char.ToLower(ch);
						continue;
					}

					first = true;
					chars[i] = char.ToUpper(ch);
				}

				return new String(chars);
			}
		}
	}

	/// <summary>
	/// Only one outer pair of the same quote kind is removed; a lone quote or mismatched quotes
	/// stay unchanged.
	/// </summary>
	public static string? RemoveQuotes(string? text) {
		if (text == null) {
			return null;
		}

		if (text.Length >= 2 && text.StartsWith("'") && text.EndsWith("'")) {
			return text[1..^1];
		}

		if (text.Length >= 2 && text.StartsWith("\"") && text.EndsWith("\"")) {
			return text[1..^1];
		}

		return text;
	}

	/// <summary>
	/// Every \r is dropped before each \n becomes Environment.NewLine, so \r\n and \n end up the
	/// same, but a lone \r simply vanishes.
	/// </summary>
	public static string? EnsureFullNewLine(string? text) =>
		text?.Replace("\r", String.Empty)
			.Replace("\n", Environment.NewLine);

	public static string? EnsureSingleLine(this string? text) =>
		EnsureFullNewLine(text)
			?.Replace("\t", " ")
			.Replace(Environment.NewLine, " ");

	/// <summary>
	/// Null and empty count as equal, so StringsMatch(null, "") is true; otherwise String.Equals
	/// with the given comparison decides.
	/// </summary>
	public static bool StringsMatch(
		string? a,
		string? b,
		StringComparison comparisonType = StringComparison.CurrentCulture
	) => (
		(String.IsNullOrEmpty(a) && String.IsNullOrEmpty(b)) ||
		String.Equals(a, b, comparisonType)
	);

	/// <summary>
	/// Two lowercase hex digits per byte, e.g. {10, 255} gives "0aff".
	/// </summary>
	public static string? HexString(byte[] bytes) {
		var ret = new StringBuilder(bytes.Length * 2);

		foreach (var b in bytes) {
			ret.Append(b.ToString("x2"));
		}

		return ret.ToString();
	}

	/// <summary>
	/// Keeps only the text before the first "---&gt;"; without the marker the message is returned
	/// unchanged.
	/// </summary>
	public static string? RemoveServerSideStackTrace(string? message) {
		if (!String.IsNullOrEmpty(message)) {
			int serverStackIndex = message.IndexOf(
				"--->",
				StringComparison.OrdinalIgnoreCase
			);

			if (serverStackIndex >= 0) {
				message = message[..serverStackIndex];
			}
		}

		return message;
	}

	/// <summary>
	/// With separator "," and conjunction "and": three items give "a, b and c", or "a, b, and c"
	/// with useSerialSeparator. The sequence is enumerated more than once.
	/// </summary>
	public static string? PrettyJoinItems<T>(
		string separator,
		string conjunction,
		bool useSerialSeparator,
		IEnumerable<T>? items
	) {
		if (items == null) {
			return null;
		}

		string ret;
		var itemCount = items.Count();

		T? item;

		switch (itemCount) {
			case 0: {
				return String.Empty;
			}

			case 1: {
				item = items.First();

				return item!.ToString();
			}

			case 2: {
				return $"{items.ElementAt(0)} {conjunction} {items.ElementAt(1)}";
			}

			default: {
				ret = String.Join(
					$"{separator} ",
					items.Take(itemCount - 1)
				);

				if (useSerialSeparator) {
					ret += separator;
				}

				ret = $"{ret} {conjunction} {items.Last()}";

				return ret;
			}
		}
	}

	/// <summary>
	/// Captured separators sit at odd indexes of the split result, so alternating between the lists
	/// gives "a+b-c" with "+" and "-" as words a, b, c and separators +, -.
	/// </summary>
	public static string[] SplitRetainSeparators(
		string input,
		IEnumerable<string> separators,
		out string[] matchedSeparators
	) {
		var allWords = SplitRetainSeparators(input, separators);

		var wordsWithoutSeparators = new List<string>();
		var separatorsFound = new List<string>();
		var isSeparatorIndex = false;

		foreach (var word in allWords) {
			if (isSeparatorIndex) {
				separatorsFound.Add(word);
			} else {
				wordsWithoutSeparators.Add(word);
			}

			isSeparatorIndex = !isSeparatorIndex;
		}

		matchedSeparators = separatorsFound.ToArray();
		return wordsWithoutSeparators.ToArray();
	}

	public static string? AsNullIfEmpty(this string value) =>
		String.IsNullOrEmpty(value) ? null : value;

	public static string? AsNullIfWhiteSpace(this string value) =>
		String.IsNullOrWhiteSpace(value) ? null : value;

	#endregion
	#region Private Methods

	/// <summary>
	/// Each separator is escaped and placed in its own capture group, e.g. "(\+)|(-)", so
	/// Regex.Split keeps the matched separators in its output.
	/// </summary>
	private static string[] SplitRetainSeparators(
		string input,
		IEnumerable<string> separators
	) {
		var search = String.Join(
			")|(",
			separators.Select(s => Regex.Escape(s))
		);

		return Regex.Split(input, "(" + search + ")");
	}

	#endregion

	#region Public Types

	public enum CaseState {
		Mixed,
		AllLower,
		AllUpper,
		FirstUpper
	}

	#endregion
}
