/*
 * Sets the polling interval from the Interval parameter on the deployment settings that the base
 * class selects for this command.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetDeploymentPollingIntervalExecutor : CommandGeneralExecutor
  {
    public SetDeploymentPollingIntervalExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      DeploymentSettingsForCommand.PollingInterval = TimeSpanParameterValue("Interval");
    }
  }
}
