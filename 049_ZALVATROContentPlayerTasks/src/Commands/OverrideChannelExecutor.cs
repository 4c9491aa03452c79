/*
 * Overrides the channel on the command's profile. A positive Duration makes the end local now plus
 * Duration, for example 14:00 plus 00:30 gives 14:30. Otherwise EndTimeOrNull is used.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class OverrideChannelExecutor : CommandExecutor<ContentManager.DataModel.PlayerCommandOverrideChannel>
  {
    public OverrideChannelExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandOverrideChannel command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      MainTask.OverrideChannel(Profile, new ContentManager.DataModel.ChannelOverride { ChannelId = Command.ChannelId, EndDateTime = Command.Duration > System.TimeSpan.Zero ? (System.DateTime?)System.DateTime.Now + Command.Duration : Command.EndTimeOrNull, Variables = Command.Attributes });
    }
  }
}
