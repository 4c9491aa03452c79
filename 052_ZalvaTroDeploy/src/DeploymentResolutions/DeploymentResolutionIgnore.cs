/*
 * Resolution that leaves a resource uncopied and, when a source file is known, rewrites that
 * file's paths in the deployment data to its bare file name.
 */
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentResolutions
{
    public class DeploymentResolutionIgnore : DeploymentResolution
    {
        public DeploymentResolutionIgnore(DeploymentData deploymentData, FileInfo sourceInfo, PathIterator pathIterator, IPlayerContext context) : base(deploymentData, sourceInfo, pathIterator, context)
        {
        }


        public override string Description()
        {
            return "Ignoring resource from \"" + (_sourceInfo == null ? null : _sourceInfo.ToString()) + "\".";
        }

        public override string ToString()
        {
            return "Ignore";
        }

        protected override void UncheckedResolve()
        {
            // Without a source file, as in the app expansion problem, nothing is rewritten; with
            // C:\x\a.png, FixUpDeploymentPaths changes matching file paths that lack Reference
            // behavior to a.png.
            if (this.SourceInfo != null)
                FixUpDeploymentPaths(this.SourceInfo.Name);
            _success = true;
        }

        public override string SuccessMessage
        {
            get
            {
                return "Ignored.";
            }
        }

        public override DeploymentBehavior AssociatedBehavior
        {
            get
            {
                return DeploymentBehavior.Duplicate;
            }
        }
    }
}
