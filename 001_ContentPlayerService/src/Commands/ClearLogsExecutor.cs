/*
 * Executor whose only action is to ask the service to clear its logs; it reads no command
 * parameters.
 */
using ContentManager.DataModel;

namespace ContentPlayerService.Commands
{
    class ClearLogsExecutor : CommandGeneralExecutor
    {
        public ClearLogsExecutor(ServiceMain service, PlayerCommandGeneral command): base(service, command)
        {
        }

        protected override void ExecuteInternal()
        {
            Service.ClearLogs();
        }
    }
}
