/*
 * Reports that the current user may not deploy to the target machine. The factory raises it when
 * the user is neither an administrator nor granted deploy rights, and ends the machine check
 * there. The only resolution offered skips the machine and is given the factory that raised the
 * problem.
 */
using System.Collections.Generic;
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentResolutions;


namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemInsufficientPermissions : DeploymentProblem
    {
        private readonly Machine _targetPlayer;

        /// <summary>
        /// The base receives the machine as its source and nulls for everything else, so
        /// TargetPlayer is overridden to return the stored machine.
        /// </summary>
        public DeploymentProblemInsufficientPermissions(Machine targetPlayer, DeploymentProblemFactory deploymentProblemFactory = null) : base(null, null, null, targetPlayer, null)
        {
            _targetPlayer = targetPlayer;
            _possibleResolutions.Add(new DeploymentResolutionSkipMachine(null, deploymentProblemFactory, null));
        }

        public override Machine TargetPlayer
        {
            get { return _targetPlayer; }
        }

        public override int Severity
        {
            get { return 7; }
        }

        public override string ToString()
        {
            return "Insufficient permissions to deploy to player.";
        }

        public override IList<string> GetDisplayParameters()
        {
            return new List<string> { TargetPlayer.Name };
        }
    }
}
