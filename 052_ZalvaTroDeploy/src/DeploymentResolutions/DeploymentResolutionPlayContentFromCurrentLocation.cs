/*
 * Resolution that keeps playing a file from where it already is, which is why its
 * AssociatedBehavior is Reference rather than Duplicate.
 */
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentResolutions
{
    public class DeploymentResolutionPlayContentFromCurrentLocation : DeploymentResolution
    {
        /// <summary>
        /// False unless the caller sets it; when true, resolving rewrites matching paths to the
        /// source file's bare name, which needs SourceInfo to be non-null.
        /// </summary>
        public bool TruncateDeploymentPath { get; set; }

        public DeploymentResolutionPlayContentFromCurrentLocation(
                DeploymentData deploymentData, FileInfo sourceInfo, PathIterator pathIterator, IPlayerContext context) : 
            base(deploymentData, sourceInfo, pathIterator, context)
        {
        }

        public override string Description()
        {
            return "Playing content from source location at \"" + (_sourceInfo == null ? null : _sourceInfo.ToString()) + "\".";
        }

        public override string ToString()
        {
            return "Play content from current location";
        }


        protected override void UncheckedResolve()
        {
            // FixUpDeploymentPaths skips locations that resolve to Reference behavior and only
            // changes paths equal to SourceInfo's full name.
            if (TruncateDeploymentPath)
                FixUpDeploymentPaths(this.SourceInfo.Name);
            _success = true;
        }

        public override string SuccessMessage
        {
            get
            {
                return "Content will be played from current location.";
            }
        }

        public override DeploymentBehavior AssociatedBehavior
        {
            get
            {
                return DeploymentBehavior.Reference;
            }
        }


    }
}
