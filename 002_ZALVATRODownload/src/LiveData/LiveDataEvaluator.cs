/*
 * Evaluates filter expressions, field-data descriptors, builtin values and joins against the
 * events held in a LiveDataContainer. BooleanResult walks BinaryOperation trees recursively down
 * to EventListFilterRule leaves. Each leaf resolves a field value and a rule value to strings,
 * then compares them as numbers, dates or text depending on the operator. FieldDataValue and
 * FieldDataBuiltinText turn descriptors into display strings. FilteredData and the join methods
 * walk event lists by writing the current event into the shared container's Event, ParentEvent and
 * Context, so those properties are changed as a side effect of the call. The optional download
 * service decides whether URL builtins return downloaded content or only the resolved URL text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Markup;
using ZalvaTro.Wayfinding.Spine;
using static Logging;

namespace ZalvaTro.Download.LiveData
{
	public class LiveDataEvaluator
	{
		/// <summary>
		/// When null, ResolveText returns the resolved URL as text instead of downloading it.
		/// </summary>
		private readonly IDownloadService _downloadService;

		public LiveDataEvaluator()
		{
			// An instance built this way has no download service, so URL builtins yield the URL
			// string rather than its content.
			_downloadService = null; //For compatibility with works using prior constructors
		}

		public LiveDataEvaluator(IDownloadService downloadService)
		{
			// A null service is rejected here; the only way to get a service-less instance is the
			// parameterless constructor.
			_downloadService = downloadService ?? throw new ArgumentNullException("downloadService");
		}

		// The results of calling BooleanResult() must remain consistent with the results of SpineRule.IsMet()
		public bool BooleanResult(BooleanValue value, LiveDataContainer container)
		{
			// Only two BooleanValue subtypes are handled; any other subtype is logged and
			// evaluates to false.
			if (value is BinaryOperation)
			{
				return BinaryOperationResult(value as BinaryOperation, container);
			}

			if (value is EventListFilterRule)
			{
				return EventListFilterRuleResult(value as EventListFilterRule, container);
			}

			Logger.Error("LiveDataEvaluator: did not understand BooleanValue type " + value.GetType());
			return false;
		}

		private bool BinaryOperationResult(BinaryOperation bo, LiveDataContainer container)
		{
			bool retVal;
			// A node with one side missing passes the other side's result through; Not is still
			// applied to it below.
			if (bo.Right == null)
			{
				retVal = BooleanResult(bo.Left, container);
			}
			else if (bo.Left == null)
			{
				retVal = BooleanResult(bo.Right, container);
			}
			else
			{
				// Corrected evaluation of boolean binary operations to ensure operator and NOT operations are properly handled
				bool result = BooleanResult(bo.Left, container);

				// Left is evaluated first, and && / || short-circuit, so with And and a false Left
				// the Right subtree is never evaluated.
				switch (bo.Operator)
				{
					case BinaryOperator.And:
						retVal = result && BooleanResult(bo.Right, container);
						break;
					case BinaryOperator.Or:
						retVal = result || BooleanResult(bo.Right, container);
						break;
					default:
						// This exception is not caught in this method and propagates to the caller
						// of BooleanResult.
						throw new ApplicationException("Unknown BinaryOperator: " + bo.Operator);
				}
			}

			// Not negates the combined result of the whole node, e.g. Not over (true And false)
			// gives true.
			if (bo.Not)
			{
				retVal = !retVal;
			}

			return retVal;
		}

		// The results of calling EventListFilterRuleResult() must remain consistent with the results of SpineRule.IsMet()
		private bool EventListFilterRuleResult(EventListFilterRule rule, LiveDataContainer container)
		{
			try
			{
				// Both sides are reduced to strings before comparing; any exception while
				// resolving or comparing is logged and the rule counts as false.
				string valueInField = EventListFilterRuleFieldValue(rule, container);
				string valueInRule = FilterRuleValue(rule.Value, container);

				return EventListFilterRuleResult(valueInField, rule.Operator, valueInRule, container.Context);
			}
			catch (Exception e)
			{
				Logger.Error("Exception evaluating expression.", e);
				return false;
			}
		}

		private string EventListFilterRuleFieldValue(EventListFilterRule rule, LiveDataContainer container)
		{
			string fieldValue;
			// Precedence is markup data, then builtin data, then the plain field name looked up on
			// container.Event.
			if (rule.MarkupData != null)
			{
				fieldValue = FieldDataValue(rule.MarkupData, container);
			}
			else if (rule.BuiltinData != null)
			{
				fieldValue = FieldDataValue(rule.BuiltinData, container);
			}
			else
			{
				fieldValue = EventUtil.ValueI18n(container.Event, rule.FieldName, container.Context);
			}

			return fieldValue;
		}

		//DPE: made static, and made it more general, so that it could be used by the hierarchy EventLists.
		// The results of calling EventListFilterRuleResult() must remain consistent with the results of SpineRule.IsMet()
		public static bool EventListFilterRuleResult(string fieldValue, EventListFilterOperator op, string value, IPlayerContext playerContext)
		{
			bool returnValue;
			// Static so callers without a container can use it; operators fall into numeric, date
			// and text groups, and any operator outside them yields false.
			switch (op)
			{
				case EventListFilterOperator.LessThan:
				case EventListFilterOperator.LessThanOrEqualTo:
				case EventListFilterOperator.Equals:
				case EventListFilterOperator.GreaterThanOrEqualTo:
				case EventListFilterOperator.GreaterThan:
				case EventListFilterOperator.NotEqualTo:
					returnValue = PassesNumeric(fieldValue, op, value);
					break;
				case EventListFilterOperator.OnSameDayAs:
				case EventListFilterOperator.Before:
				case EventListFilterOperator.OnOrBefore:
				case EventListFilterOperator.After:
				case EventListFilterOperator.OnOrAfter:
				case EventListFilterOperator.OnSameDayOfWeekAs:
				case EventListFilterOperator.BeforeOrAfter:
					returnValue = PassesDate(fieldValue, op, value, playerContext);
					break;
				case EventListFilterOperator.ExactlyMatches:
				case EventListFilterOperator.Contains:
				case EventListFilterOperator.StartsWith:
				case EventListFilterOperator.EndsWith:
				case EventListFilterOperator.DoesNotMatch:
					returnValue = PassesText(fieldValue, op, value);
					break;
				default:
					returnValue = false;
					break;
			}

			return returnValue;
		}

		private static bool PassesNumeric(string fieldValue, EventListFilterOperator op, string value)
		{
			bool retVal;

			var leftNumValue = 0;
			var rightNumValue = 0;
			var rightValue = false;
			var leftValue = false;
			// Both sides must parse as bool for the boolean path; they are then mapped to 1 and 0,
			// so "true" GreaterThan "false" is true. Because of &&, the right side is only parsed
			// as bool when the left side parses.
			var isBool = bool.TryParse(fieldValue, out leftValue) && bool.TryParse(value, out rightValue);
			// If not both bools, both must parse as int; otherwise the double path is tried, e.g.
			// "2.5" LessThan "3" fails int parsing and compares 2.5 < 3 as doubles. A mix such as
			// "true" against "1" fails every parse and yields false.
			if (isBool || (int.TryParse(fieldValue, out leftNumValue) && int.TryParse(value, out rightNumValue)))
			{
				if (isBool)
				{
					leftNumValue = leftValue ? 1 : 0;
					rightNumValue = rightValue ? 1 : 0;
				}
				switch (op)
				{
					case EventListFilterOperator.LessThan:
						retVal = leftNumValue < rightNumValue;
						break;
					case EventListFilterOperator.LessThanOrEqualTo:
						retVal = leftNumValue <= rightNumValue;
						break;
					case EventListFilterOperator.Equals:
						retVal = leftNumValue == rightNumValue;
						break;
					case EventListFilterOperator.GreaterThanOrEqualTo:
						retVal = leftNumValue >= rightNumValue;
						break;
					case EventListFilterOperator.GreaterThan:
						retVal = leftNumValue > rightNumValue;
						break;
					case EventListFilterOperator.NotEqualTo:
						retVal = leftNumValue != rightNumValue;
						break;
					default:
						retVal = false;
						break;
				}
			}
			else
			{
				var leftDoubleVal = 0.0;
				var rightDoubleVal = 0.0;
				if (Double.TryParse(fieldValue, out leftDoubleVal) && Double.TryParse(value, out rightDoubleVal))
				{
					switch (op)
					{
						case EventListFilterOperator.LessThan:
							retVal = leftDoubleVal < rightDoubleVal;
							break;
						case EventListFilterOperator.LessThanOrEqualTo:
							retVal = leftDoubleVal <= rightDoubleVal;
							break;
						case EventListFilterOperator.Equals:
							retVal = leftDoubleVal == rightDoubleVal;
							break;
						case EventListFilterOperator.GreaterThanOrEqualTo:
							retVal = leftDoubleVal >= rightDoubleVal;
							break;
						case EventListFilterOperator.GreaterThan:
							retVal = leftDoubleVal > rightDoubleVal;
							break;
						case EventListFilterOperator.NotEqualTo:
							retVal = leftDoubleVal != rightDoubleVal;
							break;
						default:
							retVal = false;
							break;
					}
				}
				else
				{
					// Text that is not numeric on either side fails every operator, including
					// NotEqualTo.
					retVal = false;
				}
			}

			return retVal;
		}

		private static bool PassesDate(string fieldValue, EventListFilterOperator op, string value, IPlayerContext playerContext)
		{
			bool retVal;
			DateTime leftDate;
			DateTime rightDate;
			// Both sides are parsed with the player context. OnSameDayAs compares only the date
			// part and OnSameDayOfWeekAs only the weekday; the other operators compare full
			// date-time values.
			if (DateTextConverterUtil.TryParse(fieldValue, true, playerContext, out leftDate) && DateTextConverterUtil.TryParse(value, true, playerContext, out rightDate))
			{
				switch (op)
				{
					case EventListFilterOperator.OnSameDayAs:
						retVal = leftDate.Date == rightDate.Date;
						break;
					case EventListFilterOperator.Before:
						retVal = leftDate < rightDate;
						break;
					case EventListFilterOperator.OnOrBefore:
						retVal = leftDate <= rightDate;
						break;
					case EventListFilterOperator.After:
						retVal = leftDate > rightDate;
						break;
					case EventListFilterOperator.OnOrAfter:
						retVal = leftDate >= rightDate;
						break;
					case EventListFilterOperator.OnSameDayOfWeekAs:
						retVal = leftDate.DayOfWeek == rightDate.DayOfWeek;
						break;
					case EventListFilterOperator.BeforeOrAfter:
						// BeforeOrAfter is true whenever the two instants differ at all.
						retVal = leftDate != rightDate;  // Added date does not equal
						break;
					default:
						retVal = false;
						break;
				}
			}
			else
			{
				// A parse failure on either side logs this message, which quotes only the field
				// text, and yields false.
				Logger.Warn("Unable to parse the text \"" + fieldValue + "\" as a date.");
				retVal = false;
			}

			return retVal;
		}

		private static bool PassesText(string fieldValue, EventListFilterOperator op, string value)
		{
			bool retVal;
			switch (op)
			{
				case EventListFilterOperator.ExactlyMatches:
					// Only the field text is trimmed, so field " Abc " matches value "abc", but
					// field "abc" does not match value " abc".
					retVal = String.Equals(fieldValue?.Trim(), value, StringComparison.CurrentCultureIgnoreCase);  // case insensitive match
					break;
				case EventListFilterOperator.Contains:
					// Contains, StartsWith and EndsWith are case-sensitive. A null field makes the
					// lifted comparison null, which is treated as false.
					retVal = fieldValue?.Trim().IndexOf(value, StringComparison.CurrentCulture) > -1;
					break;
				case EventListFilterOperator.StartsWith:
					retVal = fieldValue?.Trim().StartsWith(value, StringComparison.CurrentCulture) == true;
					break;
				case EventListFilterOperator.EndsWith:
					retVal = fieldValue?.Trim().EndsWith(value, StringComparison.CurrentCulture) == true;
					break;
				case EventListFilterOperator.DoesNotMatch:
					// Unlike ExactlyMatches, this comparison is case-sensitive, so "ABC" against
					// "abc" counts as not matching and yields true; a null field against a
					// non-null value also yields true.
					retVal = !String.Equals(fieldValue?.Trim(), value, StringComparison.CurrentCulture);
					break;
				default:
					retVal = false;
					break;
			}

			return retVal;
		}

		public string FieldDataValue(FieldData data, LiveDataContainer container)
		{
			// The -1 starting value is local, so callers of this overload never see the index the
			// full overload produces.
			int index = -1;
			return FieldDataValue(data, container, ref index);
		}

		/// <summary>
		/// The index is in/out: several branches reset it to 0, while the event-field, markup,
		/// pagination and map-marker branches forward it by ref to EventUtil.ValueI18n or
		/// Evaluator.Value. Type tests run in order and the first match returns.
		/// </summary>
		public string FieldDataValue(FieldData data, LiveDataContainer container, ref int index)
		{
			string returnText;

			FreeFormBuiltinData ffbltin = data as FreeFormBuiltinData;
			if (ffbltin != null)
			{
				index = 0;
				returnText = ffbltin.Builtin == null ? string.Empty : FieldDataBuiltinText(ffbltin.Builtin, container);
				return returnText;
			}

			FreeFormFieldData ffdata = data as FreeFormFieldData;
			Event eventToUse;
			if (ffdata != null)
			{
				returnText = null;

				// UseMasterRecord reads from ParentEvent, which the join methods set to the
				// left-hand event, instead of the current Event.
				eventToUse = ffdata.UseMasterRecord ? container.ParentEvent : container.Event;
				if (eventToUse == null)
				{
					index = 0;
				}
				else
				{
					returnText = EventUtil.ValueI18n(eventToUse, ffdata.FieldName, container.Context, ref index);
				}

				// When the event has no such field, the context variable with the same name is
				// tried. Without a context the result stays null, so this branch can return null
				// where the others return empty text.
				if (returnText == null)
				{
					container.Context?.TryGetVariableValue(ffdata.FieldName, out returnText);
				}

				return returnText;
			}

			FreeFormMarkupData ffMarkup = data as FreeFormMarkupData;
			string markupResults;
			if (ffMarkup != null)
			{
				markupResults = string.Empty;
				// Markup evaluation errors are logged and produce an empty string.
				try
				{
					markupResults = new Evaluator().Value(ffMarkup.Text, container, ref index);
				}
				catch (Exception e)
				{
					Logger.Warn("Unable to evaluate dynamic event data: \"" + ffMarkup.Text + "\".", e);
				}

				return markupResults;
			}

			PaginationData pagination = data as PaginationData;
			if (pagination != null)
			{
				// While printing, pagination text is suppressed. Otherwise it is evaluated without
				// a catch, so its errors reach the caller.
				if (container.IsPrinting)
				{
					index = 0;
					return string.Empty;
				}

				return new Evaluator().Value(pagination.Text, container, ref index);
			}

			FreeFormTextData ffData = data as FreeFormTextData;
			if (ffData != null)
			{
				index = 0;
				return ffData.Text;
			}

			if (data is WeatherFieldData)
			{
				index = 0;
				return string.Empty;
			}

			MapMarkerData mapMarker = data as MapMarkerData;
			if (mapMarker != null)
			{
				// A static value takes precedence over the event field lookup.
				if (mapMarker.StaticValue != null)
				{
					index = 0;
					return mapMarker.StaticValue;
				}

				return EventUtil.ValueI18n(container.Event, mapMarker.FieldName, container.Context, ref index);
			}

			// An unrecognised FieldData subtype is logged, resets the index and yields empty text.
			Logger.Error("LiveDataEvaluator: did not understand FieldData type " + data.GetType());
			index = 0;
			return string.Empty;
		}

		public static IEnumerable<string> FieldDataAllValues(FreeFormFieldData fffd, LiveDataContainer container)
		{
			// Returns every value of the field on the chosen event; with no event it returns a
			// single empty string, so callers always get at least one item.
			Event eventToUse = fffd.UseMasterRecord ? container.ParentEvent : container.Event;

			return eventToUse != null ? eventToUse.AllValues(fffd.FieldName) : Enumerable.Repeat(string.Empty, 1);
		}

		/// <summary>
		/// Resolves a dotted name by trying the full name first, then ever shorter prefixes, and
		/// reads the remainder as a JSON property path. For "a.b.c", it tries "a.b.c", then "a.b",
		/// then "a"; if "a" matches, it returns JsonUtil.GetPropertyValue(value of a, "b.c").
		/// </summary>
		private static string GetVariablePropertyValue(string variableName, IPlayerContext context)
		{
			bool matched = context.TryGetVariableValue(variableName, out string value);
			if (!matched && variableName.Contains("."))
			{
				var nameSplit = variableName.Split('.');
				int idx = nameSplit.Length - 1;
				// The loop stops at the first matching prefix or once idx falls below zero;
				// without a match, value is whatever the last lookup produced.
				do
				{
					idx--;
					var topName = string.Join(".", nameSplit.Take(idx + 1));
					matched = context.TryGetVariableValue(topName, out value);
				} while (!matched && idx >= 0);

				if (matched && idx < nameSplit.Length - 1)
				{
					var propPath = string.Join(".", nameSplit.Skip(idx + 1));
					value = JsonUtil.GetPropertyValue(value, propPath);
				}
			}

			return value;
		}

		public string FieldDataBuiltinText(FieldDataBuiltin builtin, LiveDataContainer container)
		{
			DateBuiltin dateBuiltin = builtin as DateBuiltin;
			DateTime dateValue;
			if (dateBuiltin != null)
			{
				dateValue = DateBuiltinUtil.Now(dateBuiltin, container.Context);
				return dateValue.ToString("o");  //SDF: changed to round-trip ("o") format - technically this should not be necessary but it helps a lot in dealing with incompatible time zones,
			}														//		 because the round-trip format string will always include the time zone info

			MachineVariableBuiltin mvBuiltin = builtin as MachineVariableBuiltin;
			string textValue;
			if (mvBuiltin != null)
			{
				// Without a context the result is empty. IsProperty enables the dotted-path lookup
				// above, and a missing variable also becomes empty.
				if (container?.Context == null)
				{
					textValue = string.Empty;
				}
				else
				{
					if (mvBuiltin.IsProperty)
					{
						textValue = GetVariablePropertyValue(mvBuiltin.VariableName, container.Context);
					}
					else
					{
						container.Context.TryGetVariableValue(mvBuiltin.VariableName, out textValue);
					}
					if (textValue == null)
					{
						textValue = string.Empty;
					}
				}

				return textValue;
			}

			RowNumberBuiltin rowNumberBltIn = builtin as RowNumberBuiltin;
			int rowIndex;
			string curntIndexString;
			if (rowNumberBltIn != null)
			{
				// Both Event and EventList are required. The result is 1 + index + Offset, so a
				// relative index of 2 with Offset 0 gives "3", and an unfound index of -1 gives
				// "0".
				if (container?.Event == null || container.EventList == null)
				{
					curntIndexString = string.Empty;
				}
				else
				{
					rowIndex = rowNumberBltIn.IsRelativeToCurrentIndex ? FieldDataBuiltinCurrentBandIndex(container) : FieldDataBuiltinCurrentRowIndex(container);
					curntIndexString = (1 + rowIndex + rowNumberBltIn.Offset).ToString();
				}

				return curntIndexString;
			}

			EnvironmentVariableBuiltin envVarBltin = builtin as EnvironmentVariableBuiltin;
			string retVal;
			if (envVarBltin != null)
			{
				try
				{
					// GetEnvironmentVariable returns null for an unset variable, so this branch
					// can return null; only a thrown exception maps to empty.
					retVal = Environment.GetEnvironmentVariable(envVarBltin.VariableName);
				}
				catch
				{
					retVal = string.Empty;
				}

				return retVal;
			}

			ChannelResourceBuiltin resourceBuiltin = builtin as ChannelResourceBuiltin;
			string resourceValue;
			if (resourceBuiltin != null)
			{
				// Without a context this branch returns null, while a context lacking the key
				// yields empty text.
				if (container?.Context == null) return null;

				container.Context.TryGetResourceValue(resourceBuiltin.Key, out resourceValue);
				return resourceValue ?? string.Empty;
			}

			PageNumberBuiltin pageNumberBltIn = builtin as PageNumberBuiltin;
			if (pageNumberBltIn != null)
			{
				string number;
				if (container?.Event == null || container.EventList == null)
				{
					number = string.Empty;
				}
				else
				{
					// The page number is 1 + PageIndex + Offset, e.g. PageIndex 0 with Offset 2
					// gives 3. A "_CurrentPage" entry in container.Data replaces it entirely,
					// ignoring Offset, and must hold a boxed int for the cast.
					rowIndex = 1 + container.PageIndex;
					rowIndex += pageNumberBltIn.Offset;
					if (container.Data.TryGetValue("_CurrentPage", out var currPageObj))
					{
						rowIndex = (int)currPageObj;
					}
					number = rowIndex.ToString();
				}

				return number;
			}

			if (builtin is TotalPagesBuiltin)
			{
				// Zero when there is no container or no "_TotalPages" entry; the entry must be a
				// boxed int.
				var numPages = (container == null) || !container.Data.TryGetValue("_TotalPages", out var totalPages) ? 0 : (int)totalPages;
				return numPages.ToString();
			}

			TotalRowsBuiltin totalRows = builtin as TotalRowsBuiltin;
			if (totalRows != null)
			{
				// IsOnlyVisibleRows selects the visible row count instead of the full row count.
				int rowTotal = totalRows.IsOnlyVisibleRows ? container.VisibleRowCount : container.RowCount;
				return rowTotal.ToString();
			}

			UrlBuiltin urlBuiltin = builtin as UrlBuiltin;
			if (urlBuiltin != null)
			{
				return ResolveText(urlBuiltin, container);
			}

			Logger.Error("LiveDataEvaluator: did not understand FieldDataBuiltin type " + builtin.GetType());
			return string.Empty;
		}

		private string ResolveText(UrlBuiltin urlBuiltin, LiveDataContainer container)
		{
			string retVal;
			// The location is resolved against the context first. With a service, the whole
			// downloaded stream is read as text, and download errors are not caught here.
			var url = DynamicUrlUtil.GetResolved(urlBuiltin.Location, container.Context);

			if (_downloadService == null)
			{
				retVal = url.ToString();
			}
			else
			{
				// The using blocks dispose the reader and the downloader once the content has been
				// read.
				using (var downloader = new DynamicUrlDownloader(url,container.Context, _downloadService))
				{
					using (StreamReader reader = new StreamReader(downloader.Execute().Stream))
					{
						retVal = reader.ReadToEnd();
					}
				}
			}

			return retVal;
		}

		// Attempt to locate the current container event
		private static int FieldDataBuiltinCurrentRowIndex(LiveDataContainer container)
		{
			// Uses the event's own Row value, or -1 when there is no event or the event has no
			// row.
			return container?.Event != null && container.Event.Row != null
				? container.Event.Row.Value
				// Unable to locate the current event in the event list or cannot obtain the sequential row index
				: -1;
		}

		// locate the current container event relative to the current index
		private static int FieldDataBuiltinCurrentBandIndex(LiveDataContainer container)
		{
			// Searches the list forward from CurrentIndex for the current event and subtracts
			// CurrentIndex, e.g. found at 12 with CurrentIndex 10 gives 2. When not found,
			// FindIndex returns -1, giving -1 - CurrentIndex.
			return container != null && container.Event != null && container.EventList != null
				? container.EventList.FindIndex(container.CurrentIndex, evt => evt == container.Event) - container.CurrentIndex
				// Unable to locate the current event in the event list or cannot obtain the sequential row index
				: -1;
		}

		private string FilterRuleValue(FilterRuleValue rule, LiveDataContainer container)
		{
			// Each rule-value subtype becomes comparison text. Literals use ToString, and field
			// values come from the current event (empty without one). Date values are "now" plus
			// Offset formatted with the context's FormatProvider. Day values are today plus Offset
			// days in short-date "d" form, or null without a context.
			FilterRuleLiteralValue literal = rule as FilterRuleLiteralValue;
			if (literal != null)
			{
				return literal.LiteralValue.ToString();
			}

			FilterRuleFieldValue field = rule as FilterRuleFieldValue;
			if (field != null)
			{
				return container.Event == null ? string.Empty : EventUtil.ValueI18n(container.Event, field.FieldName, container.Context);
			}

			FilterRuleDateValue date = rule as FilterRuleDateValue;
			if (date != null)
			{
				var formatInfo = container.Context.FormatProvider;
				var dt = container.Context.TimeSource.Now + date.Offset;
				return dt.ToString(formatInfo);
			}

			FilterRuleDayValue day = rule as FilterRuleDayValue;
			if (day != null)
			{
				var formatInfo = container.Context?.FormatProvider;
				return container.Context?.TimeSource.Now.AddDays(day.Offset).Date.ToString("d", formatInfo);
			}

			FilterRuleMachineVariableValue mv = rule as FilterRuleMachineVariableValue;
			if (mv != null)
			{
				if (container.Context == null)
				{
					return string.Empty;
				}

				// A missing variable yields empty text rather than null.
				container.Context.TryGetVariableValue(mv.VariableName, out var returnText);
				return returnText ?? string.Empty;
			}

			FilterRuleBuiltinValue ffb = rule as FilterRuleBuiltinValue;
			if (ffb != null)
			{
				return FieldDataBuiltinText(ffb.Builtin, container);
			}

			// An unrecognised rule-value subtype is logged and compares as empty text.
			Logger.Error("LiveDataEvaluator: did not understand RuleValue type " + rule.GetType());
			return string.Empty;
		}

		/// <summary>
		/// Rewrites the rule's Value in place as a numeric literal and reports whether it did so.
		/// Literal text is resolved with a fresh empty container, so "12.5" becomes 12.5 and "abc"
		/// becomes 0; a date value also becomes 0. Field, variable and builtin values are left
		/// alone.
		/// </summary>
		private bool EnsureValueIsNumeric(EventListFilterRule filterRule)
		{
			bool isNumeric;
			double num;

			if (filterRule.Value is FilterRuleLiteralValue)
			{
				isNumeric = true;
				string value = FilterRuleValue(filterRule.Value, new LiveDataContainer()); // Removed ternary operator that was causing null reference exception
				if (!Double.TryParse(value, out num))
				{
					num = 0;
				}
			}
			else if (filterRule.Value is FilterRuleDateValue)
			{
				isNumeric = true;
				num = 0;
			}
			else
			{
				isNumeric = false;
				num = 0;
			}

			if (isNumeric)
			{
				filterRule.Value = new FilterRuleLiteralValue(num);
			}

			return isNumeric;
		}

		/// <summary>
		/// Only a date value is rewritten: it is frozen into literal text computed at this moment
		/// with a fresh empty container.
		/// </summary>
		private bool EnsureValueIsText(EventListFilterRule filterRule)
		{
			if (filterRule.Value is FilterRuleDateValue)
			{
				string text = FilterRuleValue(filterRule.Value, new LiveDataContainer());
				filterRule.Value = new FilterRuleLiteralValue(text);
				return true;
			}

			return false;
		}

		/// <summary>
		/// A literal is replaced by a default day value for the same-day operators and a default
		/// date value otherwise; the literal's content is discarded.
		/// </summary>
		private static bool EnsureValueIsDate(EventListFilterRule filterRule)
		{
			if (filterRule.Value is FilterRuleLiteralValue)
			{
				if (filterRule.Operator == EventListFilterOperator.OnSameDayAs || filterRule.Operator == EventListFilterOperator.OnSameDayOfWeekAs)
				{
					filterRule.Value = new FilterRuleDayValue();
				}
				else
				{
					filterRule.Value = new FilterRuleDateValue();
				}

				return true;
			}

			return false;
		}

		/// <summary>
		/// Picks the conversion by operator group and returns true only when the rule's Value was
		/// replaced; operators outside every group return false with no change.
		/// </summary>
		public bool EnsureValueMatchesOperator(EventListFilterRule filterRule)
		{
			bool retVal = false;

			if (EventListFilterRule.NumericOperators.Contains(filterRule.Operator))
			{
				retVal = EnsureValueIsNumeric(filterRule);
			}
			else if (EventListFilterRule.DateOperators.Contains(filterRule.Operator))
			{
				retVal = EnsureValueIsDate(filterRule);
			}
			else if (EventListFilterRule.TextOperators.Contains(filterRule.Operator))
			{
				retVal = EnsureValueIsText(filterRule);
			}

			return retVal;
		}

		/// <summary>
		/// Dispatches on the join subtype, treating anything not outer, union or lookup as an inner
		/// join. Results are written back into left in place.
		/// </summary>
		public void JoinCombine(
			Join join, 
			List<Event> left, 
			IEnumerable<Event> right, 
			IPlayerContext context, 
			LiveDataContainer container)
		{
			OuterJoin outer = join as OuterJoin;
			if (outer != null)
			{
				JoinCombineOuter(outer, left, right, context, container);
				return;
			}

			var union = join as UnionJoin;
			if (union != null)
			{
				JoinCombineUnion(left, right, context, container);
				return;
			}

			var lookup = join as LookupJoin;
			if (lookup != null)
			{
				JoinCombineLookup(lookup, left, right, context, container);
				return;
			}

			JoinCombineInner(join, left, right, context, container);
		}

		private void JoinCombineInner(
			Join join, 
			List<Event> left, 
			IEnumerable<Event> right, 
			IPlayerContext context, 
			LiveDataContainer container)
		{
			// For each left/right pair whose mappings all match, clones the left event and copies
			// only the right fields it lacks, so left values win on name clashes. Left events with
			// no match are dropped, and one with two matches produces two rows.
			var joinedResult = new List<Event>();

			// JoinMatches reads these container properties: ParentEvent is the left event and
			// Event the right one. Right is enumerated once per left event.
			container.Context = context;
			foreach (var leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				foreach (var rightEvent in right)
				{
					container.Event = rightEvent;
					if (JoinMatches(join, container))
					{
						var resultEvent = (Event)leftEvent.Clone();
						joinedResult.Add(resultEvent);

						foreach (var fieldName in rightEvent.FieldNames)
						{
							// Ignore the field matching the join criteria mappings
							if (resultEvent.FieldNames.Contains(fieldName)) continue;

							resultEvent.SetValue(fieldName, rightEvent.Value(fieldName));
						}
					}
				}
			}

			// Replaces the caller's list contents with the joined rows.
			left.Clear();
			left.AddRange(joinedResult);
		}

		private void JoinCombineOuter(
			OuterJoin join, 
			List<Event> left, 
			IEnumerable<Event> right, 
			IPlayerContext context, 
			LiveDataContainer container)
		{
			var joinedResult = new List<Event>();
			// Field names seen anywhere in right, used to pad left events that find no match.
			var uniqueFieldNames = Event.UniqueFieldNames(right);

			container.Context = context;
			foreach (var leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				var firstMatch = true;
				foreach (var rightEvent in right)
				{
					container.Event = rightEvent;
					if (JoinMatches(join, container))
					{
						// The first match writes right values straight into the original left
						// event. Later matches clone that already-updated event and are appended
						// after all original rows, not beside their source.
						var resultEvent = firstMatch ? leftEvent : (Event)leftEvent.Clone();
						if (!firstMatch)
						{
							joinedResult.Add(resultEvent);
						}

						foreach (string fieldName in rightEvent.FieldNames)
						{
							resultEvent.SetValue(fieldName, rightEvent.Value(fieldName));

						}

						firstMatch = false;
					}
				}
				// Unmatched left events are kept and given an empty value for every right field
				// they lack.
				if (firstMatch)
				{
					foreach (string fieldName in uniqueFieldNames) 
					{
						if (!leftEvent.HasFieldName(fieldName)) 
						{
							leftEvent.SetValue(fieldName, string.Empty);
						}
					}
				}
			}

			left.AddRange(joinedResult);
		}

		private static void JoinCombineUnion(
			List<Event> left, 
			IEnumerable<Event> right, 
			IPlayerContext context, 
			LiveDataContainer container)
		{
			var joinedResult = new List<Event>();
			// The left rows come first, each padded with the right-only field names, then the
			// right rows padded with the left-only names; no matching is done. Padding uses
			// clones, so the source events are not modified.
			var uniqueLeftFieldNames = Event.UniqueFieldNames(left);
			var uniqueRightFieldNames = Event.UniqueFieldNames(right);

			container.Context = context;
			foreach (var leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				var resultEvent = (Event)leftEvent.Clone();
				foreach (string uniqueFieldName in uniqueRightFieldNames)
				{
					if (!resultEvent.HasFieldName(uniqueFieldName))
					{
						resultEvent.SetValue(uniqueFieldName, string.Empty);
					}
				}

				joinedResult.Add(resultEvent);
			}

			foreach (var rightEvent in right)
			{
				container.Event = rightEvent;
				var resultEvent = (Event)rightEvent.Clone();
				foreach (string uniqueFieldName in uniqueLeftFieldNames)
				{
					if (!resultEvent.HasFieldName(uniqueFieldName))
					{
						resultEvent.SetValue(uniqueFieldName, string.Empty);
					}
				}

				joinedResult.Add(resultEvent);
			}

			left.Clear();
			left.AddRange(joinedResult);
		}

		private void JoinCombineLookup(
			LookupJoin join, 
			List<Event> left, 
			IEnumerable<Event> right, 
			IPlayerContext context, 
			LiveDataContainer container)
		{
			// Each left event takes all fields of the first matching right event, overwriting its
			// own values in place; unmatched events are unchanged, and the list keeps its size.
			container.Context = context;
			foreach (var leftEvent in left)
			{
				container.ParentEvent = leftEvent;
				foreach (var rightEvent in right)
				{
					container.Event = rightEvent;

					if (JoinMatches(join, container))
					{
						foreach (string fieldName in rightEvent.FieldNames)
						{
							leftEvent.SetValue(fieldName, rightEvent.Value(fieldName));
						}

						// Stops at the first match, so later matching right events are ignored.
						break;
					}
				}
			}
		}

		internal bool JoinMatches(Join join, LiveDataContainer container)
		{
			// Every mapping must match; a join with no mappings matches every pair, which makes an
			// inner join a full cross product.
			bool retVal = true;
			foreach (FieldMapping mapping in join.FieldMappings)
			{
				if (!FieldMappingMatches(mapping, container))
				{
					retVal = false;
					break;
				}
			}

			return retVal;
		}

		private bool FieldMappingMatches(FieldMapping fm, LiveDataContainer container)
		{
			// The clone lets the master side be evaluated with ParentEvent as its Event without
			// changing the shared container. A master rule overrides the master field name, and a
			// name starting with '{' is evaluated as markup instead of read as a field.
			LiveDataContainer clone = (LiveDataContainer)container.Clone();
			clone.Event = clone.ParentEvent;

			// Extract the master data value if a rule is specified,  otherwise use the configured field.
			var mValue = (fm.MasterRule==null) 
				// DPE: take master variables into consideration.
				? fm.MasterFieldName?.StartsWith('{') == true
					? FieldDataValue(new FreeFormMarkupData { Text = fm.MasterFieldName }, clone) 
					: clone.Event.Value(fm.MasterFieldName)
				: FilterRuleValue(fm.MasterRule, clone);

			// The detail side uses the unmodified container, so it reads the current right-hand
			// Event, with the same rule and '{' markup handling.
			var dValue = fm.DetailRule == null
				// DPE: take detail variables into consideration.
				? fm.DetailFieldName?.StartsWith('{') == true
					? FieldDataValue(new FreeFormMarkupData { Text = fm.DetailFieldName }, container)
					: container.Event.Value(fm.DetailFieldName)
				: FilterRuleValue(fm.DetailRule, container);

			// Two nulls match, and exactly one null does not. Otherwise the comparison is ordinal
			// and case-sensitive, so "A" does not match "a".
			bool retVal = false;
			if (mValue == null && dValue == null)
			{
				retVal = true;
			}
			else if (mValue != null && dValue != null)
			{
				retVal = String.Equals(mValue, dValue);
			}

			return retVal;
		}

		/// <summary>
		/// Filtering with a single boolean expression tree.
		/// </summary>
		public List<Event> FilteredData(LiveDataContainer container, BooleanValue filter)
		{
			return FilteredData(container, filter, null);
		}

		public List<Event> FilteredData(LiveDataContainer container, IEnumerable<EventListFilterRule> filterRules)
		{
			return FilteredData(container, null, filterRules);
		}

		private List<Event> FilteredData(
			LiveDataContainer container,
			BooleanValue filter,
			IEnumerable<EventListFilterRule> filterRules)
		{
			List<Event> retVal;
			// Returns null, not an empty list, when neither a filter nor rules are given. Rules,
			// when present, take precedence over the filter.
			if (filter == null && filterRules == null)
			{
				retVal = null;
			}
			else
			{
				retVal = new List<Event>();

				// Each event is written into container.Event before evaluation; afterwards the
				// container is left pointing at the last event.
				foreach (var evt in container.EventList)
				{
					container.Event = evt;

					if (filterRules != null ? PassesFilterUsingAnd(container, filterRules) : BooleanResult(filter, container))
					{
						retVal.Add(evt);
					}
				}
			}

			return retVal;
		}

		private bool PassesFilterUsingAnd(LiveDataContainer container, IEnumerable<EventListFilterRule> filterRules)
		{
			bool retVal = true;
			// Rules are combined with AND and evaluation stops at the first failure; an empty rule
			// set lets every event pass.
			foreach (var filterRule in filterRules)
			{
				if (!BooleanResult(filterRule, container))
				{
					retVal = false;
					break;
				}
			}

			return retVal;
		}
	}
}
