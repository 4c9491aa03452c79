/*
 * Plays the address stored in a play-content behavior through the base class's region or template
 * routing, then signals completion right away without waiting for playback.
 */
using ContentManager.DataModel;
using Signage.Playlists;

namespace Signage.Performers
{
    internal class PlayContentPerformer : InteractionPerformer
    {
        public PlayContentPerformer(IPlayer hostPlayer, PlayContentClickBehavior behavior, PlayReason reason)
            : base(hostPlayer, behavior, reason)
        {
        }

        protected override void PerformLocal()
        {
            var beh = (PlayContentClickBehavior)Behavior;
            PlayContent(beh.Address);
            OnFinished(System.EventArgs.Empty);
        }
    }
}
