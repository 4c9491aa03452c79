/*
 * Represents a source item that could not be downloaded. It keeps the source location for its
 * messages and reports severity 9. The resolutions it offers depend on whether the deployment is
 * remote.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Deploy.DeploymentResolutions;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemNotDownloadable : DeploymentProblem
    {
        private readonly DynamicUrl _sourceLocation;

        public DeploymentProblemNotDownloadable(DeploymentData deploymentData, ILevel source, DynamicUrl sourceLocation
            , PathIterator pathIterator, IPlayerContext context, bool forRemoteDeploy)
            : base(deploymentData, pathIterator, context, source, sourceLocation)
        {
            // The location is kept in a field of its own for use in Description and
            // GetDisplayParameters.
            _sourceLocation = sourceLocation;

            // We cannot find a way to deploy content from player if we are remote deploying without using a CopyFile resolution
            // We could potentially start a player that does the copying but this is not implemented.
            if (!forRemoteDeploy)
            {
                _possibleResolutions.Add(new DeploymentResolutionPlayContentFromCurrentLocation(deploymentData, null, pathIterator, context));
            }

            // Ignore is always added, so a local deployment offers play-from-current-location
            // followed by ignore, while a remote deployment offers only ignore.
            _possibleResolutions.Add(new DeploymentResolutionIgnore(deploymentData, null, pathIterator, context));
        }


        public override int Severity
        {
            get
            {
                return 9;
            }
        }


        public override string Description
        {
            get
            {
                return 
                    "The item at" + Environment.NewLine + Environment.NewLine +
                    _sourceLocation?.ToString() + Environment.NewLine + Environment.NewLine +
                    "could not be downloaded.";
            }
        }


        public override string ToString()
        {
            return "Source content file could not be downloaded.";
        }

        public override IList<string> GetDisplayParameters()
        {
            var parameters = new List<String>();

            // The single display parameter is the location's string form.
            parameters.Add(_sourceLocation.ToString());

            return parameters;
        }
    }
}
