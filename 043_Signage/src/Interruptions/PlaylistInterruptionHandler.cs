/*
 * Scans the playlist's scheduled items in their stored order and returns the first one, other than
 * the active item, whose interruption falls inside the start–end window and whose condition passes
 * in the player context. It returns null when no item qualifies. The playlist, evaluator and
 * context are fixed at construction and shared by every call.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;

namespace Signage.Interruptions
{
    public class PlaylistInterruptionHandler
    {
        private Playlist PlayerPlaylist { get; }
        private IConditionEvaluator ConditionEvaluator { get; }
        private IPlayerContext Context { get; }

        public PlaylistInterruptionHandler (Playlist playlist, IConditionEvaluator conditionEvaluator, IPlayerContext context)
        {
            this.PlayerPlaylist = playlist;
            this.ConditionEvaluator = conditionEvaluator;
            this.Context = context;
        }

        public ScheduledContent CheckForInterruption(ScheduledContent activeScheduledContent, DateTime start, DateTime end)
        {
            ScheduledContent interruptingSchedContent = null;
            // The first qualifying item wins, so an earlier item in ScheduledItems takes
            // precedence over later ones that would also interrupt.
            foreach (var sc in this.PlayerPlaylist.ScheduledItems)
            {
                if (sc == activeScheduledContent)
                {
                    // Don't interrupt yourself
                    continue;
                }
                // Because && short-circuits, the condition is evaluated only for items whose
                // interruption happens within the window.
                if (Interruption.InterruptionHappens(sc, start, end) && ConditionEvaluator.ConditionResult(Context, sc))
                {
                    interruptingSchedContent = sc;
                    break;
                }
            }

            return interruptingSchedContent;
        }
    }
}
