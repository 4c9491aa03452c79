/*
 * Signals that the database settings lack a valid web player URL. It uses the machine from the
 * deployment data as its source, has no path iterator, context or resolutions, and reports
 * severity 10.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemMissingWebPlayerUrl : DeploymentProblem
    {
        public DeploymentProblemMissingWebPlayerUrl(DeploymentData deploymentData)
            : base(deploymentData, null, null, deploymentData.FindMachine())
        { }

        public override string ToString()
        {
            return "A valid URL for Content Player for Web is required in the database settings.";
        }

        public override string Description
        {
            get
            {
                return ToString();
            }
        }

        public override bool Equals(object obj)
        {
            // Every instance equals every other, so a hashed collection or duplicate check keeps
            // only one of these problems.
            return obj is DeploymentProblemMissingWebPlayerUrl;
        }

        public override int GetHashCode()
        {
            // The constant hash is consistent with the type-only equality above.
            return 57;
        }

        public override int Severity
        {
            get
            {
                return 10;
            }
        }
    }
}
