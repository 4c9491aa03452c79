using System;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using Signage.Contents;
using System.Collections.Generic;

namespace Signage.Interruptions
{
    public class RegionInterruptionHandler
    {
        private ScheduledFormatTemplateRegion ScheduledRegion { get; }
        private IConditionEvaluator ConditionEvaluator { get; }
        private IPlayerContext Context { get; }

        public RegionInterruptionHandler (ScheduledFormatTemplateRegion scheduledRegion, IConditionEvaluator conditionEvaluator, IPlayerContext context)
        {
            this.ScheduledRegion = scheduledRegion;
            this.ConditionEvaluator = conditionEvaluator;
            this.Context = context;
        }

        public ScheduledContent CheckForInterruption(ContentPlayer activePlayer, DateTime start, DateTime end)
        {
            // With no active player, nothing is excluded from the search.
            ScheduledContent activeScheduledContent = activePlayer?.ScheduledContent; 

            ScheduledContent result = null;
            // Stops iterating at the first match, so region order decides which item wins.
            this.ScheduledRegion.IterateScheduledContents((ScheduledContent schContent, out bool keepGoing) =>
            {
                keepGoing = true;
                if (schContent != activeScheduledContent)
                {
                    if (Interruption.InterruptionHappens(schContent, start, end) 
                        && ConditionEvaluator.ConditionResult(schContent.EffectiveCondition, Context, schContent))
                    {
                        result = schContent;
                        keepGoing = false;
                    }
                }
            });

            return result;
        }

        public (ScheduledContent, TimeSpan) FindAbsoluteScheduleInRegion(ScheduledContent activeScheduledContent, DateTime current)
        {
            TimeSpan outDuration = TimeSpan.Zero;
            ScheduledContent interruptingScheduledContent = null;

            // sort the list on absolute Schedule priority
            List<ScheduledContent> scToAnalyze = new List<ScheduledContent>();

            // Get the initial list of candidates, we'll get the non-expired content in a second
            this.ScheduledRegion.IterateScheduledContents ((ScheduledContent schContent, out bool keepGoing) =>
            {
                if (schContent.HasAbsoluteSchedule)
                {
                    scToAnalyze.Add (schContent);
                }
                keepGoing = true;
            });

            // Candidates are tried in ascending priority order, and the first one that qualifies
            // wins.
            var candidates = scToAnalyze.OrderBy (x => x.AbsoluteSchedule.Priority);

            TimeSpan tod = current.TimeOfDay;

            // determine which to play if there is an active absolute schedule
            foreach (var sc in candidates)
            {
                // looking for a higher priority interruption.  If you aren't a higher priority than the active scheduled content, the don't
                int maxPriority = (activeScheduledContent?.HasAbsoluteSchedule ?? false) && !ContentPlayer.IsContentInTimeOut (activeScheduledContent.Content, this.Context) ? activeScheduledContent.AbsoluteSchedule.Priority : Int32.MaxValue;

                // if it is the same content just busted with an absolute schedule (or perhaps this method is being called during recovery for an interrupted absolute schedule), then ignore it
                // lastly, look to see if this schedule content has entered the the expired state (perhaps that's why we got here). Just skip it for now and maybe we will pick it up after the commercial is played!
                if (sc != activeScheduledContent && !ContentPlayer.IsContentInTimeOut (sc.Content, this.Context) && ScheduleIsInEffect (sc, maxPriority, tod) && Recurrence.ScheduleOccursOn(sc, current) && ConditionEvaluator.ConditionResult(sc.EffectiveCondition, this.Context, sc))
                {
                    interruptingScheduledContent = sc;
                    // The duration is computed from the current time of day.
                    outDuration = sc.AbsoluteSchedule.ComputeDuration (tod);
                    break;
                }
            }

            return (interruptingScheduledContent, outDuration);
        }

        public static bool ScheduleIsInEffect(ScheduledContent sc, int comparePriority = int.MaxValue, TimeSpan? timeOfDay = null)
        {
            // With no time given, the local clock is used. Content with no absolute schedule is
            // never in effect.
            TimeSpan tod = timeOfDay ?? System.DateTime.Now.TimeOfDay;

            return (sc?.HasAbsoluteSchedule ?? false) ? sc.AbsoluteSchedule.IsInEffect (comparePriority, tod) : false;
        }
    }
}
