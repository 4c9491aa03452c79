/*
 * Forwards a clear-cache request to the service's listeners, optionally asking for a player
 * restart, without waiting for their reply.
 */
using ContentManager.DataModel;
using ZalvaTro.ContentPlayerShared.IPC;

namespace ContentPlayerService.Commands
{
    /// <summary>
    /// Will run an async request on another thread, carried out for async commands only
    /// </summary>
    class ClearCacheExecutor : CommandGeneralExecutor
    {
        public ClearCacheExecutor(ServiceMain service, PlayerCommandGeneral command): base(service, command)
        {
        }

        public override bool IsAsync => true;

        protected override void ExecuteInternal()
        {
            bool restartPlayer = false;
            if (this.ParameterExists("RestartPlayer"))
            {
                // An absent or unparsable RestartPlayer both leave restartPlayer false, since the
                // two-argument overload swallows the ArgumentException.
                restartPlayer = this.BooleanParameterValue("RestartPlayer", defaultValue: false);
            }
            
            PlayerRequestClearCache request = new PlayerRequestClearCache()
            {
                RestartPlayer = restartPlayer
            };
            // The call's result is discarded, so a listener's later response does not change this
            // command's result.
            Service.SendRequestToListenersAsync<PlayerResponseSuccess>(request);
        }
    }
}
