/*
 * Repairs one scheduled content and its nested scheduled contents. Null children are removed, and
 * children whose ContentUniqueId is not in the session's identity map are removed as invalid.
 * Valid children are then repaired in turn. After that, nulls are removed from the behavior, rule,
 * recurrence and interruption lists. Lists filtered with FindNullChildren get one repair item
 * each, while recurrences and interruptions get one per null entry.
 */
using ContentManager.DataModel;
using System.Collections.Generic;


namespace ContentManager.Services.DataRepair
{
    public class ScheduledContentRepairStrategy : RepairStrategy
    {
        private ScheduledContent _schedContent;

        public ScheduledContentRepairStrategy(ScheduledContent schedContent, RepairStrategySession session)
            : base(session)
        {
            _schedContent = schedContent;
        }

        public override void Execute()
        {
            // Copies the list because DeleteContent changes the live list during the loop.
            var removeSchedContent = new List<ScheduledContent>(_schedContent.ScheduledContents);

            var entityMap = Session.EntityMap;
            ILevel content = null;
            
            foreach (var schedContent in removeSchedContent)
            {
                if (schedContent == null)
                {
                    _schedContent.DeleteContent(schedContent);
                    Session.AddRepair(new RemoveListGapsRepairItem(_schedContent, "Scheduled Items"));
                }
                else if (!entityMap.TryGetValue(schedContent.ContentUniqueId, out content))
                {
                    _schedContent.DeleteContent(schedContent);
                    Session.AddRepair(new RemoveInvalidScheduledItem(_schedContent, schedContent));
                }
                else
                {
                    // Only children whose content exists are repaired further; removed children
                    // are not visited.
                    RepairExecutor.ExecuteStrategy(schedContent, Session);
                }
            }

            // Written back only when a null was found.
            var clickBehaviors = FindNullChildren(_schedContent.ClickBehaviors, out var clickChildrenFound);
            if (clickChildrenFound)
            {
                _schedContent.ClickBehaviors = clickBehaviors;
                Session.AddRepair(new RemoveListGapsRepairItem(_schedContent, "Click Behaviors"));
            }

            var playBehaviors = FindNullChildren(_schedContent.PlayBehaviors, out var playChildrenFound);
            if (playChildrenFound)
            {
                _schedContent.PlayBehaviors = playBehaviors;
                Session.AddRepair(new RemoveListGapsRepairItem(_schedContent, "Play Behaviors"));
            }

            var rules = FindNullChildren(_schedContent.Rules, out var ruleChildrenFound);
            if (ruleChildrenFound)
            {
                _schedContent.Rules = rules;
                Session.AddRepair(new RemoveListGapsRepairItem(_schedContent, "Rules"));
            }

            // Copies the list for the same reason as above; each null adds its own "Recurrences"
            // item.
            foreach (var recurrence in new List<Recurrence>(_schedContent.Recurrences))
            {
                if (recurrence == null)
                {
                    _schedContent.RemoveRecurrence(recurrence);
                    Session.AddRepair(new RemoveListGapsRepairItem(_schedContent, "Recurrences"));
                }
            }

            foreach (var interruption in new List<Interruption>(_schedContent.Interruptions))
            {
                if (interruption == null)
                {
                    _schedContent.RemoveInterruption(interruption);
                    Session.AddRepair(new RemoveListGapsRepairItem(_schedContent, "Interruptions"));
                }
            }
        }
    }
}
