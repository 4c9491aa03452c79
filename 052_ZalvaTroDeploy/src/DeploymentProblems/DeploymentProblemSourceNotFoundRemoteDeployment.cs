/*
 * Same problem as a source file that cannot be found, used for remote deployment. It keeps all
 * texts and display parameters of the base class but reports a fixed severity.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Problem class that represents a source file that cannot be found.
    /// </summary>
    public class DeploymentProblemSourceNotFoundRemoteDeployment : DeploymentProblemSourceNotFound
    {
        public DeploymentProblemSourceNotFoundRemoteDeployment(DeploymentData deploymentData, ILevel source, 
            DynamicUrl sourceDynamicUrl, String sourcePath, String destPath, 
            PathIterator pathIterator, IPlayerContext context) 
            : base(deploymentData, source, sourceDynamicUrl, sourcePath, destPath, pathIterator, context)
        { }

        /// <summary>
        /// Always 10, whatever the destination path or the existence of the deployed file, unlike
        /// the base class, which can return 3.
        /// </summary>
        public override int Severity
        {
            get
            {
                return 10;
            }
        }
    }
}
