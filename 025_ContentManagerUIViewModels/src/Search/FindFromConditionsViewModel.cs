/*
 * Searches content, templates and scheduled items for those whose condition uses the same
 * condition variables and values as the condition entered in the shared ConditionsViewModel. Find
 * clears earlier results and parses the entered condition into a map from variable name to filter
 * rules. It then checks the content and template keys given at construction, and finally walks
 * every level of the company for scheduled items. Each match is passed to the base class's
 * CheckAccessAndCreateSearchResult. While subscribed, which lasts until Cleanup, status text
 * raised by the conditions view model is copied into this instance's StatusText.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.Conditions;
using static Logging;
using System.ComponentModel;

namespace ContentManager.UI.ViewModels.Search
{
    /// <summary>
    /// Provides methods and properties for searching by condition variable values.
    /// </summary>
    public class FindFromConditionsViewModel : FindViewModel
    {
        public FindFromConditionsViewModel(
            IDataLookupHelper dataHelper,
            IEnumerable<Guid> visibleContentKeys,
            IEnumerable<Guid> visibleTemplateKeys,
            ConditionsViewModel conditionsViewModel)
            : base(dataHelper)
        {
            ConditionViewModelInstance = conditionsViewModel ?? throw new ArgumentNullException(nameof(conditionsViewModel));
            // The subscription makes the conditions view model hold a reference to this instance,
            // so Cleanup has to remove it.
            ConditionViewModelInstance.PropertyChanged += (ConditionsViewModel_PropertyChanged);
            TemplateKeys = visibleTemplateKeys;
            ContentKeys = visibleContentKeys;
        }

        /// <summary>
        /// Detaching here stops status changes on the shared conditions view model from reaching
        /// this instance once it is no longer in use.
        /// </summary>
        public override void Cleanup()
        {
            base.Cleanup();

            ConditionViewModelInstance.PropertyChanged -= (ConditionsViewModel_PropertyChanged);
        }

        public ConditionsViewModel ConditionViewModelInstance { get; }

        protected override void Find()
        {
            // Results are cleared first so that repeated searches do not add to the results of the
            // previous one.
            ClearResults();
            FindInternal();
        }

        /// <summary>
        /// Any exception is logged and swallowed; StatusText then keeps whichever progress message
        /// was set last, because the reset at the end is skipped.
        /// </summary>
        private void FindInternal()
        {
            try
            {
                var dataHelper = DataHelper;

                var thisConditionVariables = new Dictionary<string, IList<EventListFilterRule>>();

                // make the list of the condition variables and values we're searching for.
                var ok = ZALVATRO.ContentManagerShared.Conditions.ConditionVariablesParser.ParseCondition(ConditionViewModelInstance.Condition, thisConditionVariables);
                // If the entered condition cannot be parsed, nothing is searched and the results
                // stay empty from the clear in Find.
                if (ok)
                {
                    StatusText = "Searching for matching content items...";
                    var foundItems = FindContentOrTemplates(ContentKeys, thisConditionVariables, dataHelper.FindContent);

                    StatusText = "Searching for matching template items...";
                    var localFoundTemplates = FindContentOrTemplates(TemplateKeys, thisConditionVariables, dataHelper.FindTemplate);
                    // The union of matched content and templates is what scheduled items without
                    // their own condition are checked against below.
                    foundItems.UnionWith(localFoundTemplates);

                    StatusText = "Searching for matching scheduled items...";
                    dataHelper.Company.IterateLevels((ILevel level, out bool keepGoing) =>
                    {
                        var item = level as ScheduledContent;
                        if (item != null)
                        {
                            // A scheduled item's own condition is tried first; the item inherits
                            // from its content only when it has no condition of its own.
                            if (ConditionsMatch(thisConditionVariables, item.Condition))
                            {
                                CheckAccessAndCreateSearchResult(item);
                            }
                            else if (item.Condition == null && foundItems.Contains(item.Content))
                            {
                                // for scheduled items that inherit the condition of their content.
                                CheckAccessAndCreateSearchResult(item);
                            }
                        }

                        // Always true, so every level of the company is visited.
                        keepGoing = true;
                    });

                    // Only reached after a successful search, so the last status message is
                    // cleared only then.
                    StatusText = string.Empty;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception in FindAsync.", ex);
            }
        }

        /// <summary>
        /// Looks up each key with findFunction, skips keys that return null, and reports and
        /// collects each item whose condition matches. The returned set lets the scheduled-item
        /// pass test membership by content.
        /// </summary>
        private ISet<Content> FindContentOrTemplates(
            IEnumerable<Guid> keys, 
            IDictionary<string, IList<EventListFilterRule>> thisConditionVariables, 
            Func<Guid, Content> findFunction)
        {
            var returnValue = new HashSet<Content>();

            foreach (var key in keys)
            {
                var content = findFunction(key);
                if (content != null)
                {
                    if (ConditionsMatch(thisConditionVariables, content.Condition))
                    {
                        CheckAccessAndCreateSearchResult(content);
                        returnValue.Add(content);
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Two conditions match only when they parse to the same set of variable names; for each
        /// variable, the lists must hold equal single rules, or else share at least one literal
        /// value. Example: searching {Region: [East, West]} matches a candidate {Region: [West]}
        /// through the overlap branch, but not {Region: [West], Zone: [A]}, because the variable
        /// counts differ (1 against 2). A candidate that fails to parse never matches.
        /// </summary>
        private bool ConditionsMatch(IDictionary<string, IList<EventListFilterRule>> thisConditionVariables, BooleanValue candidateCondition)
        {
            bool returnValue = false;

            Dictionary<string, IList<EventListFilterRule>> candidateConditionVariables = new Dictionary<string, IList<EventListFilterRule>>();
            returnValue = ZALVATRO.ContentManagerShared.Conditions.ConditionVariablesParser.ParseCondition(candidateCondition, candidateConditionVariables);
            if (returnValue)
            {
                // check to see if the condition contains the same var / value pairs we're searching for.
                if (thisConditionVariables.Count == candidateConditionVariables.Count)
                {
                    // Because the counts are equal, finding every search key in the candidate
                    // means the two key sets are the same.
                    foreach (var key in thisConditionVariables.Keys)
                    {
                        if (!candidateConditionVariables.ContainsKey(key))
                        {
                            returnValue = false;
                            break;
                        }
                        else
                        {
                            var thisRuleList = thisConditionVariables[key];
                            var candidateRuleList = candidateConditionVariables[key];
                            // When each side has exactly one rule, the whole rules are compared
                            // with Equals, not just their literal values.
                            if (thisRuleList.Count == 1 && thisRuleList.Count == candidateRuleList.Count)
                            {
                                if (thisRuleList[0].Equals(candidateRuleList[0]))
                                {
                                    continue;
                                }
                                else
                                {
                                    returnValue = false;
                                    break;
                                }
                            }
                            else
                            {
                                // Rule values that are not FilterRuleLiteralValue become null in
                                // these sets.
                                var thisLiteralValues = new HashSet<FilterRuleLiteralValue>(
                                    thisRuleList.Select(s => s.Value as FilterRuleLiteralValue));

                                var candidateVarValues = new HashSet<FilterRuleLiteralValue>(
                                    candidateRuleList.Select(s => s.Value as FilterRuleLiteralValue));

                                // Any literal value found in both sets is enough for this variable
                                // to match.
                                if(thisLiteralValues.FirstOrDefault(s => candidateVarValues.Contains(s)) == null)
                                {
                                    returnValue = false;
                                    break;
                                }
                            }
                        }
                    }
                }
                else
                {
                    returnValue = false;
                }
            }

            return returnValue;
        }

        private IEnumerable<Guid> TemplateKeys { get; set; }

        private IEnumerable<Guid> ContentKeys { get; set; }

        /// <summary>
        /// Only a StatusText change on the conditions view model is copied across; other property
        /// changes are ignored.
        /// </summary>
        private void ConditionsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(e.PropertyName == nameof(StatusText))
            {
                StatusText = ConditionViewModelInstance.StatusText;
            }
        }
    }
}
