/*
 * Compares events for sorting and grouping. EventComparison compares group-by values first and
 * uses the sort rules only on a tie, which keeps events with equal group values together when it
 * drives a sort. Values for each event are computed lazily and cached in one
 * EventComparisonSessionValue per event for the life of the session. A pair of values is compared
 * as decimals if both parse, else as dates (casual words allowed, relative to the time fixed at
 * construction), else as text that may use a numeric prefix or suffix.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace ZalvaTro.Download.LiveData
{
    public class EventComparisonSession
    {
        private ZalvaTro.Download.Context.IPlayerContext Context => _container.Context;
        private readonly LiveDataContainer _container;
        private readonly System.DateTime _now;
        
        private readonly IEnumerable<EventListSortRule> _sortRules;
        private readonly GroupByCriteria _groupByCriteria;
        
        public EventComparisonSession(LiveDataContainer container, IEnumerable<EventListSortRule> sortRules, GroupByCriteria groupByCriteria)
        {
            _container = container;
            _groupByCriteria = groupByCriteria;

            // Captured once, so casual dates such as "tomorrow" resolve the same way in every
            // comparison of this session.
            _now = Context.TimeSource.Now;

            _sortRules = sortRules;

            // Without criteria, no sort rule counts as grouped.
            IList<string> groupByFields = _groupByCriteria != null 
                ? _groupByCriteria.FieldNames 
                : new List<string>();
            // Keeps, in sort-rule order, the rules whose field is also a group-by field
            // (case-insensitive). This list is already initialised because field initialisers run
            // before the constructor body.
            foreach (var sortRule in _sortRules)
            {
                if (groupByFields.Contains(sortRule.FieldName, System.StringComparer.InvariantCultureIgnoreCase))
                {
                    _groupedSortRules.Add(sortRule);
                }
            }
        }

        private readonly List<EventListSortRule> _groupedSortRules = new List<EventListSortRule>();

        /// <summary>
        /// Cache keyed by event, using the event's own equality.
        /// </summary>
        private readonly Dictionary<Event, EventComparisonSessionValue> _eventValues =
            new Dictionary<Event, EventComparisonSessionValue>();

        private EventComparisonSessionValue EventValue(Event ev)
        {
            if(!_eventValues.TryGetValue(ev, out var value))
            {
                value = _eventValues[ev] = new EventComparisonSessionValue(ev, _container);
            }
            return value;
        }

        public int EventComparison(Event ev1, Event ev2)
        {
            //Always check GroupBy first.  Once the event has been assigned a sort key, it can
            //only be assigned to the same output event if it has the same value as every other
            //item it will be grouped with.
            int result = this.GroupByComparison(ev1, ev2);
            if (result == 0)
                result = this.TextComparisonBasedOnSortRules(ev1, ev2);
            return result;

        }

        public int GroupByComparison(Event ev1, Event ev2)
        {
            // Grouped sort rules decide first and respect their direction; the remaining group-by
            // criteria compare ascending.
            int result = CompareBySortedGroupByFields(ev1, ev2);
            if (result == 0)
                result = CompareGroupByFields(ev1, ev2);
            return result;
        }
        
        private int CompareBySortedGroupByFields(Event ev1, Event ev2)
        {
            int result = 0;
            
            foreach (var sortRule in _groupedSortRules)
            {
                string value1 = EventValue(ev1).ForSortRule(sortRule);
                string value2 = EventValue(ev2).ForSortRule(sortRule);

                result = TextComparison(value1, value2);

                if (result != 0)
                {
                    // A descending rule flips the sign, so -1 becomes 1.
                    if (sortRule.Order == EventListSortOrder.Descending)
                        result = -result;
                    break;
                }
            }
            
            return result;
        }
        private int CompareGroupByFields(Event ev1, Event ev2)
        {
            int result = 0;
            // Without group-by criteria, all events compare as equal here.
            if (_groupByCriteria == null)
                return result;
            foreach (var field in _groupByCriteria.Items)
            {
                string value1 = EventValue(ev1).ForGroupByCriterion(field);
                string value2 = EventValue(ev2).ForGroupByCriterion(field);

                result = TextComparison(value1, value2);

                if (result != 0)
                {
                    break;
                }
            }
            return result;
        }

        public int TextComparisonBasedOnSortRules(Event ev1, Event ev2)
        {
            int result = 0;
            // The first rule that gives a non-zero result decides, and later rules only break
            // ties.
            foreach (var sortRule in _sortRules)
            {
                string value1 = EventValue(ev1).ForSortRule(sortRule);
                string value2 = EventValue(ev2).ForSortRule(sortRule);

                result = TextComparison(value1, value2);

                if (result != 0)
                {
                    if (sortRule.Order == EventListSortOrder.Descending)
                        result = -result;
                    break;
                }
            }
            return result;
        }

        private int TextComparison(string value1, string value2)
        {
            var context = this.Context;
            
            // Null values compare as empty strings.
            value1 ??= string.Empty;
            value2 ??= string.Empty;
            
            int result;
            
            // Numeric comparison avoids text order: "10" against "9" gives 1 here, where string
            // order would put "10" first.
            if (decimal.TryParse(value1, out var d1) && decimal.TryParse(value2, out var d2))
            {
                result = d1.CompareTo(d2);
            }
            else if (DateTextConverterUtil.TryParse(value1, true, _now, context, out var time1)
                     && DateTextConverterUtil.TryParse(value2, true, _now, context, out var time2))
            {
                result = time1.CompareTo(time2);
            }
            else
            {
                result = TextComparisonPossiblyContainingNumbers(value1, value2);
            }

            return result;
        }

        private static int TextComparisonPossiblyContainingNumbers(string value1, string value2)
        {
            // Uses culture-aware string order, which is also kept for ties on the number.
            int result = string.Compare(value1, value2);
            int alphaResult = result;
            if (result != 0)
            {
                //Check for things that end in numbers.
                int? numberResult = ComparePossibleNumericSuffix(value1, value2) ?? ComparePossibleNumericPrefix(value1, value2);
                if (numberResult.HasValue)
                {
                    result = numberResult.Value;
                    if (result == 0)
                        result = alphaResult; //When the prefix or suffix is the same, just return the alphabetical result.
                }
            }
            return result;
        }

        private static int? ComparePossibleNumericSuffix(string value1, string value2)
        {
            var ends1 = EndsInNumberRegex.Match(value1);

            // Both values must end in a number that parses as a double; otherwise the result is
            // null.
            if (ends1.Success)
            {
                var ends2 = EndsInNumberRegex.Match(value2);
                if (ends2.Success &&
                    double.TryParse(ends1.Groups[2].Value, out var num1) &&
                    double.TryParse(ends2.Groups[2].Value, out var num2))
                {
                    return CompareDoubles(num1, num2);
                }
            }
            return default;
        }
        private static int? ComparePossibleNumericPrefix(string value1, string value2)
        {
            var starts1 = StartsWithNumberRegex.Match(value1);

            // Both values must start with a number that parses as a double; otherwise the result
            // is null.
            if (starts1.Success)
            {
                var starts2 = StartsWithNumberRegex.Match(value2);
                if (starts2.Success &&
                    double.TryParse(starts1.Groups[1].Value, out var num1) &&
                    double.TryParse(starts2.Groups[1].Value, out var num2))
                {
                    return CompareDoubles(num1, num2);
                }
            }
            return default;
        }

        private static int CompareDoubles(double d1, double d2)
        {
            if (d1 < d2)
                return -1;
            if (d1 == d2)
                return 0;
            return 1;
        }

        /// <summary>
        /// A number at the end, with optional sign, thousands commas, decimals and exponent. Group
        /// 1 is the lazy prefix and group 2 is the number, so a suffix parse is tried on group 2.
        /// </summary>
        private static readonly Regex EndsInNumberRegex =
            new Regex("(.*?)([-+]?(\\d{1,3}(\\,\\d{3})*|(\\d+))(\\.?\\d+)?([eE][-+]?\\d+)?)\\s*$",
                RegexOptions.IgnoreCase);

        /// <summary>
        /// Skips leading whitespace; group 1 is the whole number, with optional sign, thousands
        /// commas, decimals and exponent.
        /// </summary>
        private static readonly Regex StartsWithNumberRegex =
            new Regex(@"^\s*([-+]?(\d{1,3}(\,\d{3})*|(\d+))(\.?\d+)?([eE][-+]?\d+)?)", RegexOptions.IgnoreCase);

	}
}
