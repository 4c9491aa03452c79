/*
 * Handles player-command behaviors. Remote ones are sent as a net-sync message built from the
 * behavior; local ones are announced through the shared static CommandPerformed event and then
 * finished.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Sync;
using Signage.Playlists;

namespace Signage.Performers
{
    class PlayerCommandPerformer : InteractionPerformer
    {
        public PlayerCommandPerformer(IPlayer hostPlayer, PlayerCommandBehavior behavior, PlayReason reason)
            : base(hostPlayer, behavior, reason)
        {
        }

        protected override bool PerformRemote()
        {
            var msg = PlayerCommandMessage.FromBehavior(Behavior as PlayerCommandBehavior);
            HostPlayer.PlaylistPlayer.SendNetSyncMessage(msg);
            // Reports the behavior as handled once the message has been passed to the playlist
            // player.
            return true;
        }

        protected override void PerformLocal()
        {
            RaiseCommandPerformed(Behavior as PlayerCommandBehavior);
            OnFinished(EventArgs.Empty);
        }
    }
}
