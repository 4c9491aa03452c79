/*
 * Resolution that skips the whole machine by setting a flag on the DeploymentProblemFactory it was
 * given; the same factory also supplies its path iterator.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Deploy.DeploymentProblems;

namespace ZalvaTro.Deploy.DeploymentResolutions
{
    class DeploymentResolutionSkipMachine : DeploymentResolution
    {
        public DeploymentResolutionSkipMachine(DeploymentData deploymentData, DeploymentProblemFactory factory, IPlayerContext context) : base(deploymentData, null, factory?.PathIterator, context)
        {
            _factory = factory;
        }

        public override string SuccessMessage
        {
            get { return "Deployment to this player will be skipped."; }
        }

        public override string Description()
        {
            return "Skipping player machine.";
        }

        public override string ToString()
        {
            return "Skip player";
        }

        /// <summary>
        /// Needs a non-null factory; a null one throws here, and Resolve catches the exception and
        /// returns false with an Error set.
        /// </summary>
        protected override void UncheckedResolve()
        {
            _factory.SkipDeploymentToMachine = true;
            _success = true;
        }

        private readonly DeploymentProblemFactory _factory;
    }
}
