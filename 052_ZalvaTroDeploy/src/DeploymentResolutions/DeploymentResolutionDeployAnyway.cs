/*
 * Resolution that lets deployment go ahead unchanged: resolving does nothing beyond recording
 * success, it carries no source file, and its AssociatedBehavior is the base default, Duplicate.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentResolutions
{
    public class DeploymentResolutionDeployAnyway : DeploymentResolution
    {
        public DeploymentResolutionDeployAnyway(DeploymentData deploymentData, PathIterator pathIterator, IPlayerContext context) : base(deploymentData, null, pathIterator, context)
        {
        }

        public override string SuccessMessage
        {
            get { return "Content will be deployed."; }
        }

        public override string ToString()
        {
            return "Deploy anyway";
        }

        protected override void UncheckedResolve()
        {
            _success = true;
        }
    }
}
