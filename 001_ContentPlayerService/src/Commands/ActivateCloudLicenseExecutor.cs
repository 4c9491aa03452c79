using ContentManager.DataModel;

namespace ContentPlayerService.Commands
{
    /// <summary>
    /// Will run an async request on another thread, carried out for async commands only
    /// </summary>
    class ActivateCloudLicenseExecutor : CommandGeneralExecutor
    {
        public ActivateCloudLicenseExecutor(ServiceMain service, PlayerCommandGeneral command): base(service, command)
        {
        }

        /// <summary>
        /// Marked async, so the command is carried out on another thread.
        /// </summary>
        public override bool IsAsync => true;

        // BugBFS-1149  The Player creates a new registration on every startup rather than using the values in the config file (PlayerSettings.xml) 
        protected override void ExecuteInternal()
        {
            string inviteCode;
            // If InviteCode is missing, its value stays null and is still passed on, so
            // ActivateCloudLicense must handle null.
            this.TryGetParameterValue("InviteCode", out inviteCode);
            Service.ActivateCloudLicense(inviteCode);
        }
    }
}
