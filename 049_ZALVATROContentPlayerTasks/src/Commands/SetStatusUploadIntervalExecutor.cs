/*
 * Turns status uploads on or off from the Enabled parameter. When Interval is present, the upload
 * interval is set first; otherwise the previous interval is kept.
 */
namespace ZALVATRO.ContentPlayerTasks.Commands
{
  internal class SetStatusUploadIntervalExecutor : CommandGeneralExecutor
  {
    public SetStatusUploadIntervalExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

    protected override void ExecuteInternal()
    {
      var wantSend = BooleanParameterValue("Enabled");
      if (ParameterExists("Interval"))
      {
        var interval = TimeSpanParameterValue("Interval");
        DeviceSettings.SendStatusInterval = interval;
      }

      DeviceSettings.WantSendStatus = wantSend;
    }
  }
}
