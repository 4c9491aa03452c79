/*
 * Runs a script behavior by sending it to other players as a net-sync message or by running it on
 * this player. On the remote path the script's markup is resolved against the live data container
 * before sending. On the local path the unresolved script, the host, the container and the play
 * reason go to a ScriptExecutor, and then the performer finishes.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Sync;
using Signage.Playlists;
using Signage.Scripts;

namespace Signage.Performers
{
    class ExecuteScriptPerformer : InteractionPerformer
    {
        private readonly LiveDataContainer _container;

        public ExecuteScriptPerformer(IPlayer hostPlayer, ExecuteScriptBehavior behavior, PlayReason reason, LiveDataContainer container)
            : base(hostPlayer, behavior, reason)
        {
            _container = container;
        }

        protected override bool PerformRemote()
        {
            var msg = ExecuteScriptMessage.FromBehavior(Behavior as ExecuteScriptBehavior);
            // Overwrites the message's script with the parsed result, so receivers get the
            // resolved text rather than the markup.
            ResolveScriptMarkup(msg);
            HostPlayer.PlaylistPlayer.SendNetSyncMessage(msg);
            return true;
        }

        private void ResolveScriptMarkup(ExecuteScriptMessage message)
        {
            var parser = new ScriptParser(message.Script, _container);
            message.Script = parser.Script.ToString();
        }

        protected override void PerformLocal()
        {
            new ScriptExecutor(((ExecuteScriptBehavior)Behavior).Script, HostPlayer, _container, Reason).Execute();
            OnFinished(EventArgs.Empty);
        }
    }
}
