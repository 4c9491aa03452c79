/*
 * Caches, for one event, the string each sort rule and group-by criterion produces, so each is
 * computed at most once per session. Before evaluating, it points the shared container's Event at
 * this event, because markup and criteria read the current event from the container.
 */
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Download.Markup;

namespace ZalvaTro.Download.LiveData
{
    internal class EventComparisonSessionValue
    {
        private Event Event { get; }
        private Context.IPlayerContext Context => _container.Context;
        private readonly LiveDataContainer _container;
        
        public EventComparisonSessionValue(Event ev, LiveDataContainer container)
        {
            this.Event = ev;
            this._container = container;
        }

        private readonly Dictionary<EventListSortRule, string> _sortRuleValues = 
            new Dictionary<EventListSortRule, string>();
        private readonly Dictionary<GroupByCriterion, string> _groupByCriterionValues = 
            new Dictionary<GroupByCriterion, string>();

        public string ForSortRule(EventListSortRule sortRule)
        {

            // Cached by rule, so repeated comparisons of this event reuse the value.
            if (!_sortRuleValues.TryGetValue(sortRule, out var value))
            {
                if (sortRule.MarkupData != null)
                {
                    // Overwrites the container's current event, which other callers share, before
                    // evaluating the rule's markup.
                    _container.Event = Event;
                    value = new Evaluator().Value(sortRule.MarkupData.Text, _container);
                }
                else
                {
                    // Without markup, the rule reads the field in the context's language through
                    // ValueI18n.
                    value = Event.ValueI18n(sortRule.FieldName, this.Context);
                }

                _sortRuleValues[sortRule] = value;
            }
            return value;
        }
        
        public string ForGroupByCriterion(GroupByCriterion criterion)
        {
            if (!_groupByCriterionValues.TryGetValue(criterion, out var value))
            {
                _container.Event = Event;
                // Criterion values also read the event from the container, so it is set first.
                value = _groupByCriterionValues[criterion] = criterion.Value(_container);
            }
            return value;
        }

    }
}
