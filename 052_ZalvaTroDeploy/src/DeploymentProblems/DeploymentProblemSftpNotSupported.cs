/*
 * Represents a deployment target that uses an SFTP host, which deployment refuses. It offers only
 * an Ignore resolution without path iterator or context and reports severity 10. Every instance is
 * equal to every other.
 */
using System;
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Problem class that represents the use of the SFTP host, which is no longer supported for deployment
    /// </summary>
    public class DeploymentProblemSftpNotSupported : DeploymentProblem
    {
        public DeploymentProblemSftpNotSupported(DeploymentData deploymentData, ILevel source)
            : base(deploymentData, null, null, source)
        {
            _possibleResolutions.Add(new DeploymentResolutionIgnore(deploymentData, null, null, null));
        }

        public override string ToString()
        {
            return "SFTP deployment is no longer supported.";
        }

        public override String Description
        {
            get
            {
                return ToString();
            }
        }

        public override bool Equals(object obj)
        {
            // Type-only equality makes all SFTP problems one entry in a hashed collection, so the
            // problem is reported once however many levels trigger it.
            return obj is DeploymentProblemSftpNotSupported;
        }

        public override int GetHashCode()
        {
            // The constant hash is consistent with the type-only equality above.
            return 58;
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
