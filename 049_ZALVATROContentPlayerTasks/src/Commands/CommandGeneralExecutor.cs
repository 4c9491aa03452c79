/*
 * Base for executors of general commands, which the factory selects by name. It adds
 * TryGetAttributeData to read a typed attribute through the command's own TryGetAttributeData.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands {
    internal abstract class CommandGeneralExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandGeneral> {
        public CommandGeneralExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

        protected bool TryGetAttributeData<T>(string key, out T data) {
            return Command.TryGetAttributeData(key, out data);
        }
    }
}
