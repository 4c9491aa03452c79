namespace ZALVATRO.ContentPlayerTasks.Commands
{
    /// <summary>
    /// Handles "AutoCalibrateDisplay": auto-adjusts the display the device settings name.
    /// </summary>
    internal class AutoAdjustDisplayExecutor : CommandGeneralExecutor
    {
        public AutoAdjustDisplayExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

        protected override void ExecuteInternal()
        {
            DisplayControl.AutoAdjust(new MonitorRs232Request(DeviceSettings, DeploymentConfigurationManager));
        }
    }
}
