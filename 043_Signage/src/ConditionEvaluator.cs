/*
 * Evaluates a scheduled item's boolean condition against a player context while the item's
 * scheduled-content variables are temporarily laid over that context. The three-argument overload
 * wraps the context for the item and copies each variable in, remembering any value it replaces.
 * It then evaluates through the download service's live-data evaluator and afterwards restores
 * each replaced value or unsets each added one. The two-argument overload does the evaluation
 * alone and treats a null condition or null context as true.
 */
using System.Collections.Generic;
using System.Linq;

using ContentManager.DataModel;

using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;

using Signage.Playlists;

namespace Signage 
{
    public class ConditionEvaluator : IConditionEvaluator 
    {
        public ConditionEvaluator(IScheduledContentVariablesContainer scheduledContentVariablesContainer) 
        {
            SchedContentVariablesContainer = scheduledContentVariablesContainer;
        }

        private IScheduledContentVariablesContainer SchedContentVariablesContainer { get; }

        /// <summary>
        /// Passing null as the condition makes the item's own EffectiveCondition the one evaluated.
        /// </summary>
        public bool ConditionResult(IPlayerContext context, IScheduled schItem) 
        {
            return ConditionResult(null, context, schItem);
        }

        public bool ConditionResult(BooleanValue condition, IPlayerContext context, IScheduled schItem) 
        {
            IPlayerContext scheduledContext = new ScheduledContentContext(context, schItem);
            // Variables are looked up by the item's UniqueId. A null or empty result leaves the
            // context untouched and skips both the set and the clear step.
            IDictionary<string, string> variables = SchedContentVariablesContainer.ScheduledContentVariables(schItem.UniqueId);
            IDictionary<string, string> existingVariables = new Dictionary<string, string>();
            bool hasVariables = variables != null && variables.Any();

            if (hasVariables) 
            {
                // The returned context is kept because it may be a further wrapper, and the same
                // instance must be used for evaluation and for clearing.
                scheduledContext = SetVariablesInContext(schItem, scheduledContext, variables, existingVariables);
            }

            BooleanValue effectiveCondition = condition ?? schItem.EffectiveCondition;
            bool result = ConditionResult(effectiveCondition, scheduledContext);

            if (hasVariables) 
            {
                // This runs only after evaluation, so the overlaid variables are visible to the
                // condition but do not stay behind in the context.
                ClearVariablesFromContext(scheduledContext, variables.Keys, existingVariables);
            }

            return result;
        }

        public bool ConditionResult(BooleanValue condition, IPlayerContext context) 
        {
            // The default of true means a missing condition or context counts as satisfied.
            bool result = true;

            if (condition != null && context != null) 
            {
                result = Settings.DownloadService.LiveDataEvaluator.BooleanResult(condition, new LiveDataContainer(context));
            }

            return result;
        }

        private static IPlayerContext SetVariablesInContext(IScheduled schItem, IPlayerContext newContext, IDictionary<string, string> variables, IDictionary<string, string> existingVariables) 
        {
            var scheduledContext = newContext as ScheduledContentContext;

            // The caller already passes a ScheduledContentContext for this item, so a new wrapper
            // is made only when the context is some other type or wraps a different item.
            if (scheduledContext == null || scheduledContext.ScheduledItem.UniqueId != schItem.UniqueId) 
            {
                newContext = new ScheduledContentContext(newContext, schItem);
            }

            foreach (KeyValuePair<string, string> variable in variables) 
            {
                string existingValue;

                // The prior value is recorded for the restore step. For example, with an existing
                // "zone"="A" and a scheduled "zone"="B", evaluation sees B and A is put back
                // afterwards, while a variable that had no value is later unset.
                if (newContext.TryGetRuntimeVariableValue(variable.Key, out existingValue)) 
                {
                    existingVariables[variable.Key] = existingValue;
                }

                newContext.SetRuntimeVariable(variable.Key, variable.Value);
            }

            return newContext;
        }

        private static void ClearVariablesFromContext(IPlayerContext newContext, IEnumerable<string> variableNames, IDictionary<string, string> existingVariables) 
        {
            // The loop walks the overlaid names rather than existingVariables, so every name set
            // here is either restored or unset.
            foreach (string name in variableNames) 
            {
                string existingValue;

                if (existingVariables.TryGetValue(name, out existingValue)) 
                {
                    newContext.SetRuntimeVariable(name, existingValue);
                }
                else 
                {
                    newContext.UnsetRuntimeVariable(name);
                }
            }
        }
    }
}
