using ContentManager.DataModel;


namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// This class is used to inform the user that flash is no longer supported. This class should not be attached to any content, and it always skips the deployment.
    /// </summary>
    class DeploymentProblemFlashNotSupported : DeploymentProblem
    {
        /// <summary>
        /// Holds its own player because the base is given only the player and nulls.
        /// </summary>
        private readonly Machine _targetPlayer;

        public DeploymentProblemFlashNotSupported(Machine targetPlayer) : base(null, null, null, targetPlayer, null)
        {
            _targetPlayer = targetPlayer;
        }

        public override Machine TargetPlayer
        {
            get { return _targetPlayer; }
        }

        /// <summary>
        /// Shown with severity 3, between a version mismatch and a permissions problem.
        /// </summary>
        public override int Severity
        {
            get { return 3; }
        }

        public override string Description
        {
            get { return "Flash items are no longer supported. These items will be skipped on the player."; }
        }

        public override string ToString()
        {
            return "Flash items are no longer supported. These items will be skipped on the player.";
        }
    }
}
