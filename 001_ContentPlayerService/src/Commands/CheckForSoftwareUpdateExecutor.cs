/*
 * Executor for the check-for-update command that hands straight over to the service's software
 * update check, reading no parameters.
 */
using ContentManager.DataModel;

namespace ContentPlayerService.Commands
{
    class CheckForSoftwareUpdateExecutor : CommandExecutor<PlayerCommandCheckForUpdate>
    {
        public CheckForSoftwareUpdateExecutor(ServiceMain service, PlayerCommandCheckForUpdate command): base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            Service.CheckForSoftwareUpdate();
        }
    }
}
