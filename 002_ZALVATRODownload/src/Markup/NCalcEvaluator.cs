/*
 * Evaluates markup expressions against a live-data container and supplies the built-in functions
 * those expressions can call. Value stores the expression text and container in instance
 * properties, runs the subclass's Evaluate, and clears both afterward. Any exception becomes a
 * logged warning and an empty result. Function calls arrive at EvaluateFunction, which first tries
 * the case-insensitive built-in table; otherwise it evaluates all arguments to strings, hands them
 * to Directive parsing and converts the resulting text to a number where possible. Each built-in
 * reads its arguments as strings and checks their count; on bad input it logs a warning and
 * usually sets an empty-string result rather than throwing.
 */
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Base;
using ZalvaTro.Download.LiveData;
using static Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace ZalvaTro.Download.Markup
{
    /// <summary>
    /// A subclass supplies expression evaluation and argument evaluation, while this class holds
    /// the state for one Value call at a time and implements the function library.
    /// </summary>
    public abstract class NCalcEvaluator
    {
        #region Function name constants

        /// <summary>
        /// Every name is compared with the caller's name after ToUpperInvariant, so a new constant
        /// must be all upper case or its case label can never match.
        /// </summary>
        private const string FunctionNameRandom = "RANDOM";
        private const string FunctionNameRowCount = "ROWCOUNT";
        private const string FunctionNameLen = "LEN";
        private const string FunctionNameMid = "MID";
        private const string FunctionNameDateCompare = "DATECOMPARE";
        private const string FunctionNameDate = "DATE";
        private const string FunctionNameInt = "INT";
        private const string FunctionNameFloat = "FLOAT";
        private const string FunctionNameAddYears = "ADDYEARS";
        private const string FunctionNameAddQuarters = "ADDQUARTERS";
        private const string FunctionNameAddMonths = "ADDMONTHS";
        private const string FunctionNameAddWeeks = "ADDWEEKS";
        private const string FunctionNameAddWeekdays = "ADDWEEKDAYS";
        private const string FunctionNameAddDays = "ADDDAYS";
        private const string FunctionNameAddHours = "ADDHOURS";
        private const string FunctionNameAddMinutes = "ADDMINUTES";
        private const string FunctionNameAddSeconds = "ADDSECONDS";
        private const string FunctionNameAddMilliseconds = "ADDMILLISECONDS";
        private const string FunctionNameDateAdd = "DATEADD";
        private const string FunctionNameAddTime = "ADDTIME";
        private const string FunctionNameLower = "LOWER";
        private const string FunctionNameUpper = "UPPER";
        private const string FunctionNameTitle = "TITLE";
        private const string FunctionNameDecode = "DECODE";
        private const string FunctionNameEncode = "ENCODE";
        private const string FunctionNameHtmlDecode = "HTMLDECODE";
        private const string FunctionNameHtmlEncode = "HTMLENCODE";
        private const string FunctionNameFilename = "FILENAME";
        private const string FunctionNameMatch = "MATCH";
        private const string FunctionNameExpand = "EXPAND";
        private const string FunctionNameHighlighted = "HIGHLIGHTED";
        private const string FunctionNameFromUnixTime = "FROMUNIXTIME";
        private const string FunctionNameToUnixTime = "TOUNIXTIME";
        private const string FunctionNameTrim = "TRIM";
        private const string FunctionNameReplace = "REPLACE";

        #endregion

        /// <summary>
        /// Evaluate runs while Text and Container are set, and its return value becomes Value's
        /// result. EvaluateFunctionArgument reduces one argument to a string and is the only way
        /// the handlers below read arguments, so whatever it returns, including null, is what they
        /// see.
        /// </summary>
        protected abstract string Evaluate();
        protected abstract string EvaluateFunctionArgument(INCalcFunctionArgument func);

        /// <summary>
        /// Both are set only for the duration of one Value call and reset to null in its finally
        /// block. TryParseDate, ROWCOUNT and several handlers read Container, so they work only
        /// while an evaluation is in progress. Because this state lives on the instance, a second
        /// Value call on the same instance, nested or concurrent, would overwrite it and then clear
        /// it under the first.
        /// </summary>
        protected string Text { get; private set; }
        protected LiveDataContainer Container { get; private set; }

        /// <summary>
        /// Returns the evaluated string. An exception anywhere in Evaluate, including one from a
        /// function handler, is logged together with the expression text and yields an empty string
        /// instead of propagating.
        /// </summary>
        public string Value(string text, LiveDataContainer container)
        {
            Text = text;
            Container = container;

            try
            {
                return Evaluate();
            }
            catch (Exception ex)
            {
                Logger.Warn("Unable to evaluate expression \"" + text + "\".", ex);
                return string.Empty;
            }
            finally
            {
                // Cleared even after an exception, so the instance keeps no reference to the
                // container between calls.
                Text = null;
                Container = null;
            }
        }

        /// <summary>
        /// Parses with the container's context, so Container must be set; every caller here passes
        /// true for allowCasual.
        /// </summary>
        private bool TryParseDate(string text, bool allowCasual, out DateTime result)
        {
            return DateTextConverterUtil.TryParse(text, allowCasual, Container.Context, out result);
        }

        /// <summary>
        /// Turns a directive's text result into the narrowest type the parsers accept, so
        /// expression arithmetic and comparisons see numbers. For example, "42" becomes the long
        /// 42, "4.5" becomes the double 4.5, and "abc" stays a string; null becomes the int 0. Both
        /// parses use the current culture, and the default double parse allows group separators. So
        /// under a culture that groups digits with commas, "1,000" fails as a long but becomes the
        /// double 1000.
        /// </summary>
        protected static object TypedValue(string value)
        {
            if (value == null)
                return 0;

            if (long.TryParse(value, out long itemLong))
                return itemLong;

            if (double.TryParse(value, out double itemDouble))
                return itemDouble;

            return value;
        }

        /// <summary>
        /// Evaluate a function callback. The callee is expected to
        /// set the function's result via the INCalcFunction.Result property.
        /// </summary>
        /// <param name="name">The function name</param>
        /// <param name="func">Function object</param>
        protected void EvaluateFunction(string name, INCalcFunction func)
        {
            // Built-ins take precedence: a directive whose name matches one of the constants is
            // never reached through this path.
            if (!TryEvaluateFunction(name, func))
            {
                // ToList evaluates every argument once, eagerly and in argument order, before the
                // directive is parsed.
                IEnumerable<object> parameters = func.Arguments
                                                        .Select(EvaluateFunctionArgument)
                                                        .ToList();

                // Passed by reference to Directive.Value; its value after the call is not used
                // here.
                var offset = -1;
                Directive directive = Directive.Parse(name, parameters);

                // A directive that fails to parse is only logged; Value is still called on it, and
                // its text still becomes the result.
                if (directive.Type == DirectiveType.Error)
                    Logger.Warn("Did not understand directive \"" + name + "\"");

                string itemValue = directive.Value(Container, ref offset);
                func.Result = TypedValue(itemValue);
            }
        }

        /// <summary>
        /// Returns true when the name matched a built-in, in which case that handler has set
        /// func.Result. The match ignores case, so "len", "Len" and "LEN" are the same function.
        /// Unknown names return false without touching func.
        /// </summary>
        private bool TryEvaluateFunction(string name, INCalcFunction func)
        {
            switch (name.ToUpperInvariant())
            {
                case FunctionNameRandom:
                    EvaluateRandom(func);
                    break;

                case FunctionNameRowCount:
                    // Counts the container's events; it takes no arguments and ignores any that
                    // are passed.
                    func.Result = Container.EventList.Count;
                    break;

                case FunctionNameLen:
                    EvaluateLen(func);
                    break;

                case FunctionNameMid:
                    EvaluateMid(func);
                    break;

                case FunctionNameDateCompare:
                    EvaluateDateCompare(func);
                    break;

                case FunctionNameDate:
                    EvaluateDate(func);
                    break;

                case FunctionNameFloat:
                    EvaluateFloat(func);
                    break;

                case FunctionNameInt:
                    EvaluateInt(func);
                    break;

                // The ADD* family shares DateAdd with the date as the first argument; the string
                // is only the name used in log messages.
                case FunctionNameAddYears:
                    DateAdd(DatePartType.Year, func, "AddYears", false);
                    break;

                case FunctionNameAddQuarters:
                    DateAdd(DatePartType.Quarter, func, "AddQuarters", false);
                    break;

                case FunctionNameAddMonths:
                    DateAdd(DatePartType.Month, func, "AddMonths", false);
                    break;

                case FunctionNameAddWeeks:
                    DateAdd(DatePartType.Week, func, "AddWeeks", false);
                    break;

                case FunctionNameAddWeekdays:
                    DateAdd(DatePartType.WeekDay, func, "AddWeekdays", false);
                    break;

                case FunctionNameAddDays:
                    DateAdd(DatePartType.Day, func, "AddDays", false);
                    break;

                case FunctionNameAddHours:
                    DateAdd(DatePartType.Hour, func, "AddHours", false);
                    break;

                case FunctionNameAddMinutes:
                    DateAdd(DatePartType.Minute, func, "AddMinutes", false);
                    break;

                case FunctionNameAddSeconds:
                    DateAdd(DatePartType.Second, func, "AddSeconds", false);
                    break;

                case FunctionNameAddMilliseconds:
                    DateAdd(DatePartType.Millisecond, func, "AddMilliseconds", false);
                    break;

                case FunctionNameDateAdd:
                    EvaluateDateAdd(func);
                    break;

                case FunctionNameAddTime:
                    EvaluateAddTime(func);
                    break;

                case FunctionNameLower:
                    EvaluateLower(func);
                    break;

                case FunctionNameUpper:
                    EvaluateUpper(func);
                    break;

                case FunctionNameTitle:
                    EvaluateTitle(func);
                    break;

                case FunctionNameDecode:
                    EvaluateDecode(func);
                    break;

                case FunctionNameEncode:
                    EvaluateEncode(func);
                    break;

                case FunctionNameHtmlDecode:
                    EvaluateHtmlDecode(func);
                    break;

                case FunctionNameHtmlEncode:
                    EvaluateHtmlEncode(func);
                    break;

                case FunctionNameFilename:
                    EvaluateFilename(func);
                    break;

                case FunctionNameMatch:
                    EvaluateMatch(func);
                    break;

                case FunctionNameExpand:
                    EvaluateExpand(func);
                    break;

                case FunctionNameHighlighted:
                    EvaluateHighlighted(func);
                    break;

                case FunctionNameFromUnixTime:
                    EvaluateFromUnixTime(func);
                    break;

                case FunctionNameToUnixTime:
                    EvaluateToUnixTime(func);
                    break;

                case FunctionNameTrim:
                    EvaluateTrim(func);
                    break;

                case FunctionNameReplace:
                    EvaluateReplace(func);
                    break;

                default:
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Joins the named field's value from each event whose index appears in the container's
        /// "_HighlightedIndices" list. The optional second argument is the separator and defaults
        /// to a comma. Events that lack the field add nothing, not even a separator. Example:
        /// indices [0, 2] whose events hold "a" and "c", with separator ";", give "a;c". When no
        /// such list is stored, the result is an empty string.
        /// </summary>
        private void EvaluateHighlighted(INCalcFunction func)
        {
            if (func.ArgumentCount > 0)
            {
                // The separator argument is evaluated before the field-name argument.
                string separator = func.ArgumentCount > 1 ? EvaluateFunctionArgument(func.Argument(1)) : ",";
                string fieldName = EvaluateFunctionArgument(func.Argument(0));
                var result = new StringBuilder();
                if (Container.Data.TryGetValue("_HighlightedIndices", out object itemValue) && itemValue != null)
                {
                    // The stored object must be an IList<int>; any other type throws
                    // InvalidCastException, which Value turns into an empty result.
                    var highlightedIndices = (IList<int>)itemValue;
                    // Set after the first value is appended, so the separator is written only
                    // before the second and later values.
                    bool first = false;
                    foreach (int idx in highlightedIndices)
                    {
                        string value = null;
                        var lastEvent = Container.EventList[idx];
                        if (lastEvent.TryGetValue(fieldName, out value))
                        {
                            if (first)
                            {
                                result.Append(separator);
                            }

                            result.Append(value);
                            first = true;
                        }
                    }
                }
                func.Result = result.ToString();
            }
            else
            {
                LogIncorrectParameterCount(FunctionNameHighlighted);
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// With two or three arguments, returns a bool from Regex.IsMatch: text, pattern, and an
        /// optional option string converted by PerlStyleRegexOptions. Any other count sets an empty
        /// string instead, so the result can be either type.
        /// </summary>
        private void EvaluateMatch(INCalcFunction func)
        {
            if (func.ArgumentCount == 3 || func.ArgumentCount == 2)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                string pattern = EvaluateFunctionArgument(func.Argument(1));

                var options = ZalvaTro.Base.Text.PerlStyleRegexOptions(func.ArgumentCount == 3
                    ? EvaluateFunctionArgument(func.Argument(2))
                    : string.Empty);

                func.Result = Regex.IsMatch(text, pattern, options);
            }
            else
            {
                LogIncorrectParameterCount("match");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// FILENAME, TITLE, UPPER, LOWER, DECODE, ENCODE, HTMLDECODE and HTMLENCODE share one
        /// shape. Each takes exactly one argument and passes a null argument through as null. Any
        /// other argument count logs a warning and gives an empty string. Here Path.GetFileName
        /// keeps the last path segment, so "dir/report.pdf" gives "report.pdf".
        /// </summary>
        private void EvaluateFilename(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string filename = EvaluateFunctionArgument(func.Argument(0));
                if (filename is not null)
                    filename = Path.GetFileName(filename);

                func.Result = filename;
            }
            else
            {
                LogIncorrectParameterCount("filename");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// Lowercases first because TextInfo.ToTitleCase leaves words that are entirely upper case
        /// unchanged, so "HELLO wORLD" becomes "Hello World". The invariant culture keeps the
        /// result independent of the thread culture.
        /// </summary>
        private void EvaluateTitle(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("title");
                func.Result = string.Empty;
            }
        }
        private void EvaluateUpper(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = text.ToUpperInvariant();

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("upper");
                func.Result = string.Empty;
            }
        }
        private void EvaluateLower(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = text.ToLowerInvariant();

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("lower");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// Lists every value of the named field in the container through LiveDataEvaluator and
        /// wraps each in the optional prefix and suffix. The results are joined with the optional
        /// separator, which defaults to "|". Example: values x and y with arguments ("F", "[", "]")
        /// give "[x]|[y]". A missing prefix or suffix is an empty string.
        /// </summary>
        private void EvaluateExpand(INCalcFunction func)
        {
            if (func.ArgumentCount > 0)
            {
                // Only FieldName is set on the reference; its other properties keep their
                // defaults.
                var formFieldRef = new FreeFormFieldData
                {
                    FieldName = EvaluateFunctionArgument(func.Argument(0))
                };

                string preText = func.ArgumentCount > 1 ? EvaluateFunctionArgument(func.Argument(1)) : string.Empty;
                string postText = func.ArgumentCount > 2 ? EvaluateFunctionArgument(func.Argument(2)) : string.Empty;
                string separator = func.ArgumentCount > 3 ? EvaluateFunctionArgument(func.Argument(3)) : "|";

                var output = LiveDataEvaluator.FieldDataAllValues(formFieldRef, Container)
                                        .Select(value => $"{preText}{value}{postText}");

                func.Result = string.Join(separator, output);
            }
            else
            {
                LogIncorrectParameterCount("expand");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// Reverses percent-encoding, so "a%20b" becomes "a b".
        /// </summary>
        private void EvaluateDecode(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = Uri.UnescapeDataString(text);

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("decode");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// Percent-encodes characters outside the URI unreserved set, so "a b&amp;c" becomes
        /// "a%20b%26c".
        /// </summary>
        private void EvaluateEncode(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = Uri.EscapeDataString(text);

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("encode");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// Turns character entities back into characters, so "&amp;lt;b&amp;gt;" becomes
        /// "&lt;b&gt;".
        /// </summary>
        private void EvaluateHtmlDecode(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = WebUtility.HtmlDecode(text);

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("htmldecode");
                func.Result = string.Empty;
            }
        }
        /// <summary>
        /// Escapes HTML-significant characters, so "&lt;b&gt;" becomes "&amp;lt;b&amp;gt;".
        /// </summary>
        private void EvaluateHtmlEncode(INCalcFunction func)
        {
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                if (text is not null)
                    text = WebUtility.HtmlEncode(text);

                func.Result = text;
            }
            else
            {
                LogIncorrectParameterCount("htmlencode");
                func.Result = string.Empty;
            }
        }

        /// <summary>
        /// Chooses the bounds passed to ThreadSafeRandom.Next from zero, one or two arguments; any
        /// argument beyond the second is ignored.
        /// </summary>
        private void EvaluateRandom(INCalcFunction func)
        {
            int min, max;

            // If either of the two parameters cannot be
            // parsed to an integer then log it and use a default
            if (func.ArgumentCount >= 2)
            {
                string val = EvaluateFunctionArgument(func.Argument(0));
                if (!int.TryParse(val, out min))
                {
                    LogParameterParseError("random", 0, val);
                    min = 0;
                }

                val = EvaluateFunctionArgument(func.Argument(1));
                if (!int.TryParse(val, out max))
                {
                    LogParameterParseError("random", 1, val);
                    // Derived from min, which is already settled. So ("10", "x") gives bounds 10
                    // and 110, and ("x", "y") gives 0 and 100.
                    max = min + 100;
                }
            }

            // If the one parameter cannot be parsed to an integer then
            // log it and use 100. If the one parameter is ok then
            // set it as the upper limit for the random number and
            // use zero (0) as the lower limit.
            else if (func.ArgumentCount == 1)
            {
                min = 0;
                string val = EvaluateFunctionArgument(func.Argument(0));
                if (!int.TryParse(val, out max))
                {
                    LogParameterParseError("random", 0, val);
                    max = 100;
                }
            }

            // No parameters so use 0 and 100 as the limits for the
            // random number we are about to generate.
            else
            {
                min = 0;
                max = 100;
            }

            func.Result = ThreadSafeRandom.Next(min, max);
        }

        /// <summary>
        /// Null and empty text both give 0. A wrong argument count also gives 0 rather than an
        /// empty string, so LEN always yields a number.
        /// </summary>
        private void EvaluateLen(INCalcFunction func)
        {
            // There must be 1 parameter
            if (func.ArgumentCount == 1)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                func.Result = string.IsNullOrEmpty(text) ? 0 : text.Length;
            }
            else
            {
                LogIncorrectParameterCount("len");
                func.Result = 0;
            }
        }

        /// <summary>
        /// Picks one of the two static overloads by argument count. The start index and the length
        /// must parse as int; failing to parse either gives an empty result.
        /// </summary>
        private void EvaluateMid(INCalcFunction func)
        {
            // There must be 2 or 3 parameters
            if (func.ArgumentCount != 2 && func.ArgumentCount != 3)
                LogIncorrectParameterCount("mid");

            // Path /w (2) parameters
            else if (func.ArgumentCount == 2)
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                string strStartIndex = EvaluateFunctionArgument(func.Argument(1));

                if (int.TryParse(strStartIndex, out int startIndex))
                    func.Result = EvaluateMid(text, startIndex);

                else
                {
                    LogParameterParseError("mid", 1, strStartIndex, "startIndex");
                    func.Result = string.Empty;
                }
            }

            // Path w/ (3) parameters
            else
            {
                string text = EvaluateFunctionArgument(func.Argument(0));
                string strStartIndex = EvaluateFunctionArgument(func.Argument(1));

                if (!int.TryParse(strStartIndex, out int startIndex))
                {
                    LogParameterParseError("mid", 1, strStartIndex, "startIndex");
                    func.Result = string.Empty;
                }
                else
                {
                    // The length is evaluated only after the start index parses, so a bad start
                    // index leaves the third argument unevaluated.
                    string strLength = EvaluateFunctionArgument(func.Argument(2));

                    if (!int.TryParse(strLength, out int length))
                    {
                        LogParameterParseError("mid", 2, strLength, "length");
                        func.Result = string.Empty;
                    }
                    else
                        func.Result = EvaluateMid(text, startIndex, length);
                }
            }
        }

        /// <summary>
        /// A negative start index counts from the end and is clamped at zero, and the length is cut
        /// to what remains. Example: ("Hello", -3, 2) gives start 5-3=2 and length min(2,3)=2,
        /// returning "ll"; ("Hello", 1, 99) cuts the length to 4, returning "ello". A start past
        /// the end makes the length negative, so Substring throws; that is logged and gives an
        /// empty string.
        /// </summary>
        private static string EvaluateMid(string text, int startIndex, int length)
        {
            try
            {
                if (startIndex < 0)
                {
                    startIndex = text.Length + startIndex;
                    if (startIndex < 0)
                        startIndex = 0;
                }

                // Ensure that the value in the length position isn't
                // beyond the end of the string. This prevents exceptions
                // from being thrown and means we always return as much
                // of the required string as is available.
                length = Math.Min(length, text.Length - startIndex);

                return text.Substring(startIndex, length);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LogEvaluationError("mid", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Same start rules without a length. ("Hello", -10) clamps the start to 0 and returns
        /// "Hello", and ("Hello", 5) returns an empty string. ("Hello", 6) throws inside Substring
        /// and is logged, which also returns an empty string.
        /// </summary>
        private static string EvaluateMid(string text, int startIndex)
        {
            try
            {
                if (startIndex < 0)
                {
                    startIndex = text.Length + startIndex;
                    if (startIndex < 0)
                        startIndex = 0;
                }

                return text.Substring(startIndex);
            }
            catch (ArgumentOutOfRangeException ex)
            {
                LogEvaluationError("mid", ex);
                return string.Empty;
            }
        }

        /// <summary>
        /// Parses both arguments as dates in the container's context. Returns 1, -1 or 0 when the
        /// first date is later than, earlier than or equal to the second.
        /// </summary>
        private void EvaluateDateCompare(INCalcFunction func)
        {
            // Set up front so that every early return below leaves an empty-string result.
            func.Result = string.Empty;

            if (func.ArgumentCount != 2)
            {
                LogIncorrectParameterCount("DateCompare");
                return;
            }

            string strLhs = EvaluateFunctionArgument(func.Argument(0));
            if (!TryParseDate(strLhs, true, out DateTime lhs))
            {
                LogParameterParseError("DateCompare", 0, strLhs);
                return;
            }

            string strRhs = EvaluateFunctionArgument(func.Argument(1));
            if (!TryParseDate(strRhs, true, out DateTime rhs))
            {
                LogParameterParseError("DateCompare", 1, strRhs);
                return;
            }

            int result;
            // DateTime comparison uses ticks alone and ignores Kind, so two values parsed with
            // different kinds are compared by their clock readings.
            if (lhs > rhs)
                result = 1;
            else if (lhs < rhs) 
                result = -1;
            else 
                result = 0;

            func.Result = result;
        }

        /// <summary>
        /// Adds a TimeSpan to a date. The second argument goes through TimeSpan.TryParse under the
        /// current culture, so "01:30:00" adds an hour and a half and "2" adds two days. The sum is
        /// returned as text from DateTime.ToString() in the current culture's default format, not
        /// as a DateTime as in DateAdd.
        /// </summary>
        private void EvaluateAddTime(INCalcFunction func)
        {
            func.Result = string.Empty;

            if (func.ArgumentCount != 2)
            {
                LogIncorrectParameterCount("AddTime");
                return;
            }

            string strLhs = EvaluateFunctionArgument(func.Argument(0));
            if (!TryParseDate(strLhs, true, out DateTime lhs))
            {
                LogParameterParseError("AddTime", 0, strLhs);
                return;
            }

            string strRhs = EvaluateFunctionArgument(func.Argument(1));
            if (!TimeSpan.TryParse(strRhs, out TimeSpan rhs))
            {
                LogParameterParseError("AddTime", 1, strRhs);
                return;
            }

            func.Result = (lhs + rhs).ToString();
        }

        /// <summary>
        /// Parses the first argument as a date and formats it with the optional second argument,
        /// which defaults to "s", the sortable ISO 8601 pattern.
        /// </summary>
        private void EvaluateDate(INCalcFunction func)
        {
            if (func.ArgumentCount == 1 || func.ArgumentCount == 2)
            {
                string dateTimeText = EvaluateFunctionArgument(func.Argument(0));
                if (TryParseDate(dateTimeText, true, out DateTime result))
                {
                    string format = "s";
                    if (func.ArgumentCount > 1)
                        format = EvaluateFunctionArgument(func.Argument(1));

                    // "U" and "R" denote Universal time so we need to convert the local time to Universal
                    if (format.Equals("r", StringComparison.InvariantCultureIgnoreCase) ||
                        format.Equals("u", StringComparison.InvariantCulture))
                    {
                        // Only lowercase "u" is checked because the "U" format converts to
                        // universal time itself during formatting. The "r" and "u" patterns only
                        // label the value as UTC, so without this call a local time would be
                        // printed as if it were UTC.
                        result = result.ToUniversalTime();
                    }

                    func.Result = result.ToString(format);
                }
                else
                {
                    LogParameterParseError("Date", 0, dateTimeText);
                    func.Result = string.Empty;
                }
            }
            else
            {
                LogIncorrectParameterCount("Date");
                func.Result = string.Empty;
            }
        }

        /// <summary>
        /// Extracts an integer from loose text and returns it as a long. With a format string it
        /// returns text instead: ("abc-42xyz", "D5") gives "-00042".
        /// </summary>
        private void EvaluateInt(INCalcFunction func)
        {
            if (func.ArgumentCount != 1 && func.ArgumentCount != 2)
            {
                LogIncorrectParameterCount("Int");
                func.Result = string.Empty;
            }
            else
            {
                long value = ExtractInt(EvaluateFunctionArgument(func.Argument(0)));

                if (func.ArgumentCount > 1)
                {
                    string format = EvaluateFunctionArgument(func.Argument(1));
                    // Formats with the current culture; an invalid format string throws
                    // FormatException, which Value logs and turns into an empty result.
                    func.Result = value.ToString(format);
                }
                else
                {
                    func.Result = value;
                }
            }
        }

        /// <summary>
        /// An empty extraction means no number was found and yields 0 without a warning. A run that
        /// is found but does not parse as a long, such as too many digits for the type, logs a
        /// warning and also yields 0.
        /// </summary>
        private static long ExtractInt(string text)
        {
            string itemText = ExtractIntText(text);

            if (string.IsNullOrEmpty(itemText))
                return 0;

            if (!long.TryParse(itemText, out long value))
            {
                Logger.WarnFormat("Markup int function failed to parse integer from \"{0}\". Returning zero.",
                    text);
                value = 0;
            }

            return value;
        }

        /// <summary>
        /// Returns the first run that starts with a digit or sign and continues with digits.
        /// Example: "abc-42xyz" starts at '-' (index 3), takes "42" and stops at 'x', returning
        /// "-42". "12.7" stops at the separator and returns "12", so fractions are dropped. A lone
        /// sign, or text with no digit, gives an empty string.
        /// </summary>
        private static string ExtractIntText(string text)
        {
            // Extract out a substring that contains a parseable long (integer) value
            // even if there's an issue with the formatting.

            // For example if the value is: ""
            // The value we should return is: 100000

            // Handle "E+" specifically. E+ is Euler's number raised to the power X.
            // If we try to work with an "E+" string index based on indexing decimal
            // strings we will otherwise have a problem what will lead to us returning
            // incorrect values.
            // Use double.TryParse with NumberStyles.Float instead. Get the value as
            // a double and then convert to a long for this function.
            if (text.Contains("E+") || text.Contains("E-"))
            {
                // Only text containing an upper-case "E+" or "E-" takes this path, and only if the
                // whole text parses as a double. "1.5E+3" becomes "1500", and the cast drops any
                // fraction. Text that fails to parse falls through to the scan below.
                if (double.TryParse(text, out double doubleValue))
                    return ((long)doubleValue).ToString();
            }

            // Find the first character in the string that contains a digit.
            // Keep track of negative sign so that the result of ExtractInt()
            // still works as the function name implies.

            // Earlier implementation of this function simply extract out the
            // digits from a string. This lead to issues because a number like
            // -5 would be returned as 5. And yes, we need ExtractInt() to
            // be able to determine that the value in the string is a -.

            char positiveSign = PositiveSign;
            char negativeSign = NegativeSign;
            int start = 0;
            for (; start < text.Length; start++)
            {
                int c = text[start];
                if (char.IsDigit((char)c) || c == positiveSign || c == negativeSign)
                    break;
            }

            // Find the first character after the first found digit that
            // *isn't* a digit. Break on the first such character.
            int finish = Math.Min(start + 1, text.Length);
            // Starts one past the first sign or digit so that a leading sign is kept. Math.Min
            // stops it from going past the end when nothing was found.
            for (; finish < text.Length; finish++)
                if (!char.IsDigit(text[finish]))
                    break;

            // Take the range of chars between the found offsets
            // and turn it into a string we can return to the caller.
            string result = text.Substring(start, finish - start);

            // Exclude single plus or minus sign
            return result.Length == 1 && !char.IsDigit(result[0])
                ? string.Empty
                : result;
        }

        /// <summary>
        /// Works like INT but keeps the fraction. With a decimal point as the culture's separator,
        /// ("x12.5.3y", "F2") gives "12.50"; without a format the result is the double itself.
        /// </summary>
        private void EvaluateFloat(INCalcFunction func)
        {
            if (func.ArgumentCount != 1 && func.ArgumentCount != 2)
            {
                LogIncorrectParameterCount("Float");
                func.Result = string.Empty;
            }
            else
            {
                double value = ExtractFloat(EvaluateFunctionArgument(func.Argument(0)));

                if (func.ArgumentCount > 1)
                {
                    string format = EvaluateFunctionArgument(func.Argument(1));
                    func.Result = value.ToString(format);
                }
                else
                {
                    func.Result = value;
                }
            }
        }

        /// <summary>
        /// As in ExtractInt, finding no number gives 0 silently, and a run that will not parse logs
        /// a warning and gives 0.
        /// </summary>
        private static double ExtractFloat(string text)
        {
            string itemText = ExtractFloatText(text);

            if (string.IsNullOrEmpty(itemText))
                return 0;

            if (!double.TryParse(itemText, out double value))
            {
                Logger.WarnFormat("Markup float function failed to parse double from \"{0}\". Returning zero.",
                    text);
                value = 0;
            }

            return value;
        }

        /// <summary>
        /// The scan accepts one decimal separator anywhere in the run and stops at a second one.
        /// Example: "x12.5.3y" starts at '1', takes "12", accepts the first '.', takes "5" and
        /// stops at the second '.', returning "12.5". ".5" returns ".5" and "-.5" returns "-.5". A
        /// result made of a single sign or separator is discarded as empty.
        /// </summary>
        private static string ExtractFloatText(string text)
        {
            // Extract out a substring that contains a parseable double (decimal) value
            // even if there's an issue with the formatting.
            //
            // For example if the value is: "100aaa.0bbb0"
            // The value we should return is: 100

            // Handle "E+" specifically. E+ is Euler's number raised to the power X.
            // If we try to work with an "E+" string index based on indexing decimal
            // strings we will otherwise have a problem what will lead to us returning
            // incorrect values.
            // 
            // Use double.TryParse with NumberStyles.Float instead. Get the value as
            // a double and then convert it to an exact string for this function.
            if (text.Contains("E+") || text.Contains("E-"))
            {
                // Same exponent path as INT, but the value keeps its fraction and is turned back
                // into text for ExtractFloat to parse again.
                if (double.TryParse(text, out double doubleValue))
                    return DoubleConverter.ToExactString(doubleValue);
            }

            char positiveSign = PositiveSign;
            char negativeSign = NegativeSign;
            char decimalSeparatorChar = DecimalSeparator;

            // Find the first character in the string that contains a digit
            int start = 0;
            // Set when the run begins at a separator, so the extension loop will not accept a
            // second one.
            bool decimalFound = false;
            for (; start < text.Length; start++)
            {
                char c = text[start];

                if (c == decimalSeparatorChar)
                {
                    decimalFound = true;
                    break;
                }

                if (char.IsDigit(c) || c == positiveSign || c == negativeSign)
                    break;
            }

            // Find the first character after the first found digit that
            // *isn't* a digit. Break on the first such character.
            int finish = Math.Min(start + 1, text.Length);
            for (; finish < text.Length; finish++)
            {
                char c = text[finish];
                if (c == decimalSeparatorChar)
                {
                    // A second separator ends the run.
                    if (decimalFound)
                        break;

                    decimalFound = true;
                }

                else if (!char.IsDigit(c))
                    break;
            }

            // Take the range of chars between the found offsets
            // and turn it into a string we can return to the caller.
            string result = text[start..finish];

            // Exclude single plus, minus sign, or decimal sep
            return result.Length == 1 && !char.IsDigit(result[0])
                ? string.Empty
                : result;
        }

        /// <summary>
        /// The sign and decimal-separator characters are read from the current culture each time
        /// they are used. The scans compare one character at a time, so when the culture defines a
        /// multi-character string they fall back to the ASCII character.
        /// </summary>
        private static char NegativeSign
            => NumberFormatInfo.CurrentInfo.NegativeSign.Length == 1
                ? NumberFormatInfo.CurrentInfo.NegativeSign[0]
                : '-';

        private static char PositiveSign
            => NumberFormatInfo.CurrentInfo.PositiveSign.Length == 1
                ? NumberFormatInfo.CurrentInfo.PositiveSign[0]
                : '+';

        private static char DecimalSeparator
            => NumberFormatInfo.CurrentInfo.NumberDecimalSeparator.Length == 1
                ? NumberFormatInfo.CurrentInfo.NumberDecimalSeparator[0]
                : '.';

        /// <summary>
        /// Maps the date-part name in the first argument, ignoring case, to a DatePartType. It then
        /// calls DateAdd with the date and amount in the second and third arguments. The accepted
        /// names match T-SQL DATEADD, so "y" and "dy" (day of year) add days, while "w", "dw" and
        /// "weekday" select working-day stepping here rather than plain days. An unknown name logs
        /// a parse error and gives an empty result.
        /// </summary>
        private void EvaluateDateAdd(INCalcFunction func)
        {
            if (func.ArgumentCount == 3)
            {
                string part = EvaluateFunctionArgument(func.Argument(0));
                DatePartType datePart;
                switch (part.ToUpperInvariant())
                {
                    case "YEAR":
                    case "YYYY":
                    case "YY":
                        datePart = DatePartType.Year;
                        break;
                    
                    case "QQ":
                    case "QUARTER":
                    case "Q":
                        datePart = DatePartType.Quarter;
                        break;
                    
                    case "MM":
                    case "MONTH":
                    case "M":
                        datePart = DatePartType.Month;
                        break;
                    
                    case "DY":
                    case "DD":
                    case "DAYOFYEAR":
                    case "DAY":
                    case "D":
                    case "Y":
                        datePart = DatePartType.Day;
                        break;
                    
                    case "WEEK":
                    case "WK":
                    case "WW":
                        datePart = DatePartType.Week;
                        break;
                    
                    case "DW":
                    case "WEEKDAY":
                    case "W":
                        datePart = DatePartType.WeekDay;
                        break;
                    
                    case "HOUR":
                    case "HH":
                        datePart = DatePartType.Hour;
                        break;
                    
                    case "MI":
                    case "MINUTE":
                    case "N":
                        datePart = DatePartType.Minute;
                        break;
                    
                    case "SS":
                    case "SECOND":
                    case "S":
                        datePart = DatePartType.Second;
                        break;
                    
                    case "MS":
                    case "MILLISECOND":
                        datePart = DatePartType.Millisecond;
                        break;
                    
                    default:
                        LogParameterParseError("DateAdd", 0, part);
                        func.Result = string.Empty;
                        return;
                }

                // Passes true so DateAdd reads the date from the second argument and the amount
                // from the third.
                DateAdd(datePart, func, "DateAdd", true);
            }
            else
            {
                LogIncorrectParameterCount("DateAdd");
                func.Result = string.Empty;
            }
        }

        /// <summary>
        /// Shared by DATEADD and the ADD* functions; firstArgIsDatePart moves the date and the
        /// amount one argument to the right. ADDDAYS(date, 2) reads indices 0 and 1, while
        /// DATEADD("d", date, 2) reads 1 and 2. Every failure leaves the empty string set at the
        /// top; success sets a local DateTime, not a string.
        /// </summary>
        private void DateAdd(DatePartType datePart, INCalcFunction func, string functionName, bool firstArgIsDatePart)
        {
            func.Result = string.Empty;

            int expectedParameterCount = firstArgIsDatePart ? 3 : 2;
            if (func.ArgumentCount != expectedParameterCount)
            {
                LogIncorrectParameterCount(functionName);
                return;
            }

            int dateIndex = firstArgIsDatePart ? 1 : 0;
            string strDate = EvaluateFunctionArgument(func.Argument(dateIndex));
            if (!TryParseDate(strDate, true, out DateTime date))
            {
                LogParameterParseError(functionName, dateIndex, strDate);
                return;
            }

            // The client side control and KeyAdd use Universal time. So we need
            // to ensure that the time we're about to manipulate is in Universal
            // time as well.
            date = date.ToUniversalTime();

            int valueIndex = firstArgIsDatePart ? 2 : 1;
            string strValue = EvaluateFunctionArgument(func.Argument(valueIndex));
            int valueInt;
            double valueDouble;
            // Calendar units and working days need a whole count, so ADDMONTHS(date, 1.5) fails to
            // parse and gives an empty result. Fixed-length units accept fractions, so
            // ADDDAYS(date, 1.5) adds 36 hours.
            if (datePart == DatePartType.Year ||
                datePart == DatePartType.Quarter ||
                datePart == DatePartType.Month ||
                datePart == DatePartType.WeekDay)
            {
                if (!int.TryParse(strValue, out valueInt))
                {
                    LogParameterParseError(functionName, valueIndex, strValue);
                    return;
                }

                valueDouble = 0;
            }
            else
            {
                if (!double.TryParse(strValue, out valueDouble))
                {
                    LogParameterParseError(functionName, valueIndex, strValue);
                    return;
                }

                valueInt = 0;
            }

            DateTime result;
            switch (datePart)
            {
                case DatePartType.Year:
                    result = date.AddYears(valueInt);
                    break;

                case DatePartType.Quarter:
                    // A quarter is three calendar months, and AddMonths clamps the day of month.
                    // So adding a quarter to the 31st of a month lands on the last day of a
                    // shorter target month.
                    result = date.AddMonths(valueInt * 3);
                    break;

                case DatePartType.Month:
                    result = date.AddMonths(valueInt);
                    break;

                case DatePartType.Day:
                    result = date.AddDays(valueDouble);
                    break;

                case DatePartType.Week:
                    // A week is seven days, so fractions work: 0.5 weeks adds 3.5 days.
                    result = date.AddDays(valueDouble * 7);
                    break;

                case DatePartType.WeekDay:
                    // Counted in UTC, so each step's day of week is judged on the UTC calendar day
                    // rather than the local one.
                    result = AddWeekDays(date, valueInt);
                    break;

                case DatePartType.Hour:
                    result = date.AddHours(valueDouble);
                    break;

                case DatePartType.Minute:
                    result = date.AddMinutes(valueDouble);
                    break;

                case DatePartType.Second:
                    result = date.AddSeconds(valueDouble);
                    break;

                case DatePartType.Millisecond:
                    result = date.AddMilliseconds(valueDouble);
                    break;

                default:
                    result = date;
                    Logger.ErrorFormat("DateAdd: Unexpected DatePartType value: \"{0}\". Ignoring.", datePart);
                    break;
            }

            // The above calculations are based on Universal time. Convert to
            // local time before returning to match the rest of Markup.
            result = result.ToLocalTime();

            func.Result = result;
        }

        /// <summary>
        /// Steps one calendar day at a time in the direction of value's sign. It counts only days
        /// that are not Saturday, not Sunday and not reported by IsHoliday, until the count is used
        /// up. Example: from a Friday with value 1, Saturday and Sunday are skipped and Monday ends
        /// the walk; from a Saturday with 1 the result is also Monday. Zero returns dt unchanged,
        /// and the time of day is always kept.
        /// </summary>
        private static DateTime AddWeekDays(DateTime dt, int value)
        {
            int sign = value < 0 ? -1 : 1;
            while (value != 0)
            {
                dt = dt.AddDays(sign);
                if (dt.DayOfWeek != DayOfWeek.Saturday && dt.DayOfWeek != DayOfWeek.Sunday && !IsHoliday(dt))
                    value -= sign;
            }
            
            return dt;
        }

        private static bool IsHoliday(DateTime dt)
        {
            return false;
        }

        /// <summary>
        /// Reads whole seconds since the Unix epoch as a long and formats the matching local time
        /// with the optional format, which defaults to "s". For example, 3600 is one hour after the
        /// epoch, shown in the machine's local zone. A value outside the DateTimeOffset range makes
        /// FromUnixTimeSeconds throw ArgumentOutOfRangeException, which Value turns into an empty
        /// result.
        /// </summary>
        private void EvaluateFromUnixTime(INCalcFunction func)
        {
            if (func.ArgumentCount != 1 && func.ArgumentCount != 2)
            {
                LogIncorrectParameterCount("FromUnixTime");
                func.Result = string.Empty;
                    return;
            }

            string strValue = EvaluateFunctionArgument(func.Argument(0));
            if (long.TryParse(strValue, out long value))
            {
                var date = DateTimeOffset.FromUnixTimeSeconds(value);
                string format = func.ArgumentCount == 1
                    ? "s"
                    : EvaluateFunctionArgument(func.Argument(1));

                func.Result = date.LocalDateTime.ToString(format);
            }
            else
            {
                LogParameterParseError("FromUnixTime", 0, strValue);
                func.Result = string.Empty;
            }
        }

        /// <summary>
        /// Converts a parsed date to whole Unix seconds as a long. The DateTimeOffset constructor
        /// takes its offset from the value's Kind: UTC values use offset zero, while local and
        /// unspecified values use the local zone's offset. So the same clock reading can give
        /// different results depending on how the date text was parsed.
        /// </summary>
        private void EvaluateToUnixTime(INCalcFunction func)
        {
            if (func.ArgumentCount != 1)
            {
                LogIncorrectParameterCount("ToUnixTime");
                func.Result = string.Empty;
                return;
            }

            string strValue = EvaluateFunctionArgument(func.Argument(0));

            if (TryParseDate(strValue, true, out DateTime dateValue))
            {
                var result = new DateTimeOffset(dateValue).ToUnixTimeSeconds();
                func.Result = result;
            }
            else
            {
                LogParameterParseError("ToUnixTime", 0, strValue);
                func.Result = string.Empty;
            }
        }

        /// <summary>
        /// Removes white space from both ends; a null argument gives an empty string rather than
        /// null.
        /// </summary>
        private void EvaluateTrim(INCalcFunction func)
        {
            if (func.ArgumentCount != 1)
            {
                LogIncorrectParameterCount("Trim");
                func.Result = string.Empty;
                return;
            }

            string strValue = EvaluateFunctionArgument(func.Argument(0));

            func.Result = strValue?.Trim() ?? string.Empty;
        }

        /// <summary>
        /// Regex replacement with an optional option string: a "g" in it replaces every match,
        /// otherwise only the first is replaced. Example: ("aaa", "a", "b") gives "baa", and with
        /// options "g" gives "bbb". The same option text also goes through PerlStyleRegexOptions
        /// for the regex flags. The replacement follows Regex substitution rules, so "$1" refers to
        /// the first group.
        /// </summary>
        private void EvaluateReplace(INCalcFunction func)
        {
            if (func.ArgumentCount != 3 && func.ArgumentCount != 4)
            {
                LogIncorrectParameterCount("Replace");
                func.Result = string.Empty;
                return;
            }

            string value = EvaluateFunctionArgument(func.Argument(0));
            string pattern = EvaluateFunctionArgument(func.Argument(1));
            string replacement = EvaluateFunctionArgument(func.Argument(2));

            RegexOptions options;
            bool global = false;
            if (func.ArgumentCount == 4)
            {
                string optionsText = EvaluateFunctionArgument(func.Argument(3));
                options = ZalvaTro.Base.Text.PerlStyleRegexOptions(optionsText);
                // Contains is case-sensitive, so only a lowercase "g" turns on global replacement.
                global = optionsText.Contains("g");
            }
            else
            {
                options = RegexOptions.None;
            }

            // Built on every call; an invalid pattern throws ArgumentException, which Value logs
            // and turns into an empty result.
            var regex = new Regex(pattern, options);
            func.Result = global
                ? regex.Replace(value, replacement)
                : regex.Replace(value, replacement, 1);
        }

        /// <summary>
        /// Shared warning for a wrong argument count; callers pass the function name in the
        /// spelling they want logged.
        /// </summary>
        private static void LogIncorrectParameterCount(string functionName)
        {
            Logger.WarnFormat("Markup: Incorrect number of parameters passed to {0} function.", functionName);
        }

        private static void LogParameterParseError(string functionName, int parameterIndex, string parameterText)
        {
            Logger.WarnFormat("Markup: {0} function couldn't parse parameter[{1}]: \"{2}\".",
                functionName, parameterIndex, parameterText);
        }

        /// <summary>
        /// Variant that also names the parameter, which MID uses to tell the start index from the
        /// length in the log.
        /// </summary>
        private static void LogParameterParseError(string functionName, int parameterIndex, string parameterText, string parameterName)
        {
            Logger.WarnFormat("Markup: {0} function couldn't parse {1} parameter[{2}]: \"{3}\".",
                functionName, parameterName, parameterIndex, parameterText);
        }

        /// <summary>
        /// Keeps the exception in the log entry so the reason Substring failed is recorded.
        /// </summary>
        private static void LogEvaluationError(string functionName, Exception ex)
        {
            string message = $"Markup: {functionName} function could not be evaluated.";

            Logger.Warn(message, ex);
        }

        /// <summary>
        /// Units DateAdd understands; Year, Quarter, Month and WeekDay take an integer amount, and
        /// the rest take a double.
        /// </summary>
        private enum DatePartType
        {
            Year,
            Quarter,
            Month,
            Day,
            Week,
            WeekDay,
            Hour,
            Minute,
            Second,
            Millisecond,
        }
    }
}
