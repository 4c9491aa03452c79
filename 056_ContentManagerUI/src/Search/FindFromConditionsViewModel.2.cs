/*
 * Searches for items whose condition is equivalent to the condition currently held by the
 * conditions view model. Find clears old results and runs the search on a background task. That
 * task parses the target condition into a map of variable names to filter rules, checks the
 * visible content keys and then the visible template keys, and finally walks every level of the
 * company looking for scheduled items. Each candidate's condition is parsed the same way and
 * compared variable by variable in ConditionsMatch. Matches are reported through
 * CheckAccessAndCreateSearchResult, and status text from the conditions view model is mirrored
 * into this view model's StatusText.
 */
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.Conditions;
using static Logging;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using ContentManager.UI.ViewModels.Conditions;

namespace ContentManager.UI.Search
{
    /// <summary>
    /// The FindFromConditionsViewModel.  This viewmodel lets you search from a condition.
    /// </summary>
    public class FindFromConditionsViewModel : FindViewModel
    {
        /// <summary>
        /// The constructor.  This viewmodel lets you search from a condition.
        /// </summary>
        /// <param name="dataHelper">The dataHelper containing the sampled data.</param>
        /// <param name="visibleContentKeys">The visibleContentKeys.</param>
        /// <param name="visibleTemplateKeys">The visibleTemplateKeys.</param>
        /// <param name="conditionsViewModel">The conditionsViewModel.</param>
        public FindFromConditionsViewModel(IDataLookupHelper dataHelper, IEnumerable<Guid> visibleContentKeys, IEnumerable<Guid> visibleTemplateKeys, ConditionsViewModel conditionsViewModel)
            : base(dataHelper)
        {
            this.ConditionsViewModel = conditionsViewModel;
            // The subscription lets progress messages raised by the conditions view model appear
            // as this search's StatusText; the handler at the end of the class does the copying.
            this.ConditionsViewModel.PropertyChanged += this.ConditionsViewModel_PropertyChanged;
            this.TemplateKeys = visibleTemplateKeys;
            this.ContentKeys = visibleContentKeys;
        }

        /// <summary>
        /// Gets or sets the ConditionsViewModel.
        /// </summary>
        public ConditionsViewModel ConditionsViewModel { get; private set; }

        /// <summary>
        /// Find.
        /// </summary>
        protected override void Find()
        {
            // Old results are cleared on the calling thread before the background search starts
            // adding new ones.
            this.ClearResults();
            // The task is never awaited, so FindAsync has to catch and log its own exceptions; a
            // failure ends the search without reaching the caller.
            Task.Factory.StartNew(() => this.FindAsync());
        }

        /// <summary>
        /// The main find method.
        /// </summary>
        private void FindAsync()
        {
            try
            {
                IDataLookupHelper dataHelper = this.DataHelper;
                Dictionary<string, IList<EventListFilterRule>> thisConditionVariables = new Dictionary<string, IList<EventListFilterRule>>();
                // The target condition is parsed once here, and the resulting map is reused for
                // every candidate. If parsing fails nothing is searched and the status text is
                // left unchanged.
                bool validCondition = ConditionVariablesParser.ParseCondition(this.ConditionsViewModel.Condition, thisConditionVariables);
                if (validCondition)
                {
                    this.StatusText = "Searching for matching content items...";
                    // Content and template lookups share FindContentOrTemplates and differ only in
                    // the key list and the lookup function passed in.
                    ISet<Content> foundItems = this.FindContentOrTemplates(this.ContentKeys, thisConditionVariables, dataHelper.FindContent);
                    this.StatusText = "Searching for matching template items...";
                    ISet<Content> foundTemplates = this.FindContentOrTemplates(this.TemplateKeys, thisConditionVariables, dataHelper.FindTemplate);
                    // The combined set is used below to recognise scheduled items that have no
                    // condition of their own but point at matching content or templates.
                    foundItems.UnionWith(foundTemplates);                    

                    this.StatusText = "Searching for matching scheduled items...";
                    dataHelper.Company.IterateLevels(delegate(ILevel level, out bool keepGoing)
                    {
                        ScheduledContent scheduledContent = level as ScheduledContent;
                        if (scheduledContent != null)
                        {
                            // A scheduled item is first tested on its own condition. If that
                            // fails, an item whose Condition is null is still listed when the
                            // content it schedules matched, so it effectively inherits that
                            // content's condition.
                            bool conditionMatches = this.ConditionsMatch(thisConditionVariables, scheduledContent.Condition);
                            if (conditionMatches)
                            {
                                this.CheckAccessAndCreateSearchResult(scheduledContent);
                            }
                            else if (scheduledContent.Condition == null && foundItems.Contains(scheduledContent.Content))
                            {
                                this.CheckAccessAndCreateSearchResult(scheduledContent);
                            }
                        }

                        // Setting keepGoing to true on every level makes IterateLevels visit the
                        // whole company rather than stop early.
                        keepGoing = true;
                    });

                    // The status is cleared only after a complete pass; an exception skips this
                    // line.
                    this.StatusText = string.Empty;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged rather than rethrown because the task started in Find is
                // never awaited.
                Logger.Error("Unexpected exception in FindAsync.", ex);
            }
        }

        /// <summary>
        /// Finds the content.
        /// </summary>
        /// <param name="keys">The keys.</param>
        /// <param name="thisConditionVariables">The thisConditionVariables.</param>
        /// <param name="findFunction">The findFunction.</param>
        private ISet<Content> FindContentOrTemplates(IEnumerable<Guid> keys, IDictionary<string, IList<EventListFilterRule>> thisConditionVariables, Func<Guid, Content> findFunction)
        {
            // A HashSet is returned so the caller can union the two result sets and test
            // membership cheaply.
            HashSet<Content> foundContent = new HashSet<Content>();
            foreach (Guid key in keys)
            {
                // Keys whose lookup returns null are skipped rather than treated as a failure.
                Content content = findFunction.Invoke(key);
                if (content != null && this.ConditionsMatch(thisConditionVariables, content.Condition))
                {
                    // Each match is reported as a search result immediately and also collected for
                    // the scheduled-item pass.
                    this.CheckAccessAndCreateSearchResult(content);
                    foundContent.Add(content);
                }
            }

            return foundContent;
        }

        /// <summary>
        /// Determines if the Find button can be pressed or not.
        /// </summary>
        /// <returns>A bool, whether Find can be pressed or not.</returns>
        protected override bool CanFind()
        {
            // Find is enabled as soon as a condition exists; whether it parses is checked only
            // when the search runs.
            bool canFind = this.ConditionsViewModel.Condition != null;
            return canFind;
        }

        /// <summary>
        /// Determines if the conditions match or not.
        /// </summary>
        /// <param name="thisConditionVariables">Condition variables from this condition.</param>
        /// <param name="candidateCondition">The candidate condition.</param>
        /// <returns>A bool, whether the conditions match or not.</returns>
        private bool ConditionsMatch(IDictionary<string, IList<EventListFilterRule>> thisConditionVariables, BooleanValue candidateCondition)
        {
            bool doMatch = false;
            Dictionary<string, IList<EventListFilterRule>> candidateConditionVariables = new Dictionary<string, IList<EventListFilterRule>>();
            // The candidate is parsed into its own map; if parsing fails the candidate never
            // matches.
            doMatch = ConditionVariablesParser.ParseCondition(candidateCondition, candidateConditionVariables);            

            if (doMatch)
            {
                // Equal counts, together with the per-name presence check below, mean both
                // conditions must use exactly the same set of variable names.
                if (thisConditionVariables.Count == candidateConditionVariables.Count)
                {
                    foreach (string variableName in thisConditionVariables.Keys)
                    {
                        if (!candidateConditionVariables.ContainsKey(variableName))
                        {
                            doMatch = false;
                            break;
                        }

                        IList<EventListFilterRule> thisVarRules = thisConditionVariables[variableName];
                        IList<EventListFilterRule> candidateVarRules = candidateConditionVariables[variableName];

                        // When both sides have exactly one rule for a variable, those rules must
                        // be equal by EventListFilterRule.Equals. In every other case only the
                        // rule values are compared.
                        if (thisVarRules.Count == 1 && thisVarRules.Count == candidateVarRules.Count)
                        {
                            if (thisVarRules[0].Equals(candidateVarRules[0]))
                            {
                                continue;
                            }
                            else
                            {
                                doMatch = false;
                                break;
                            }
                        }
                        else
                        {
                            // Compare values.
                            HashSet<FilterRuleLiteralValue> myFilterRuleValues = new HashSet<FilterRuleLiteralValue>(thisVarRules.Select(s => s.Value as FilterRuleLiteralValue));
                            // Rule values that are not FilterRuleLiteralValue become null in these
                            // sets.
                            HashSet<FilterRuleLiteralValue> candidateVarValues = new HashSet<FilterRuleLiteralValue>(candidateVarRules.Select(s => s.Value as FilterRuleLiteralValue));
                            // One shared literal value is enough. For example, target values A and
                            // B against candidate value B share B, so the variable matches, while
                            // candidate value C alone shares nothing and the whole comparison
                            // fails.
                            object matchingValue = myFilterRuleValues.FirstOrDefault(s => candidateVarValues.Contains(s));
                            if (matchingValue == null)
                            {
                                doMatch = false;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    doMatch = false;
                }
            }

            return doMatch;
        }

        /// <summary>
        /// Gets or sets the template keys.
        /// </summary>
        private IEnumerable<Guid> TemplateKeys { get; set; }

        /// <summary>
        /// Gets or sets the content keys.
        /// </summary>
        private IEnumerable<Guid> ContentKeys { get; set; }

        /// <summary>
        /// The update status text event handler.
        /// </summary>
        /// <param name="sender">The event sender object.</param>
        /// <param name="e">The event propertychanged args.</param>
        private void ConditionsViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only StatusText changes are forwarded; other property changes on the conditions view
            // model are ignored.
            if (e.PropertyName == "StatusText")
            {
                this.StatusText = this.ConditionsViewModel.StatusText;
            }
        }
    }
}
