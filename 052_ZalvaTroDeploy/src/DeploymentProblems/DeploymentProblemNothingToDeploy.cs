/*
 * Reported when there are no web signs to publish and no players to deploy. Only the level is
 * known, so deployment data, path iterator and context are all null. It offers an Ignore
 * resolution built entirely from nulls, reports severity 10, and uses the same text for
 * Description and ToString.
 */
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Deploy.DeploymentResolutions;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemNothingToDeploy : DeploymentProblem
    {
        public DeploymentProblemNothingToDeploy(ILevel level)
            : base(null, null, null, level)
        {
            // No deployment data or file exists at this point, so every argument to the Ignore
            // resolution is null.
            _possibleResolutions.Add(new DeploymentResolutionIgnore(null, null, null, null));
        }


        public override int Severity
        {
            get
            {
                return 10;
            }
        }


        public override string Description
        {
            get
            {
                return ToString();
            }
        }


        public override string ToString()
        {
            return "There are no web signs to publish or players to deploy.";
        }
    }
}
