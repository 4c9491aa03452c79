namespace ZALVATRO.ContentPlayerTasks.Commands
{
    /// <summary>
    /// Handles "ActivateCloudLicense": starts a cloud licence activation, with the invite code
    /// when the command carries one ("InviteCode"), else with the hardware numbers.
    /// </summary>
    internal class ActivateCloudLicenseExecutor : CommandGeneralExecutor
    {
        public ActivateCloudLicenseExecutor(MainTask mainTask, ContentManager.DataModel.PlayerCommandGeneral command) : base(mainTask, command) { }

        public override bool IsAsync => true;

        protected override void ExecuteInternal()
        {
            TryGetParameterValue("InviteCode", out string inviteCode);
            _ = MainTask.ActivateCloudLicense(inviteCode);
        }
    }
}
