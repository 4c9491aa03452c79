/*
 * Base for executors driven by PlayerCommandGeneral, fixing the command type and exposing the
 * command's typed attribute lookup to subclasses.
 */
using ContentManager.DataModel;

namespace ContentPlayerService.Commands
{
    internal abstract class CommandGeneralExecutor : CommandExecutor<PlayerCommandGeneral>
    {
        public CommandGeneralExecutor(ServiceMain service, PlayerCommandGeneral command)
            : base(service, command)
        {
        }

        protected bool TryGetAttributeData<T>(string key, out T data)
        {
            return Command.TryGetAttributeData<T>(key, out data);
        }
    }
}
