/*
 * Represents a file that is missing on the player machine but may be reachable over the network.
 * It holds the source and destination FileInfo objects. Unlike the not-accessible case, it offers
 * no Ignore resolution: the choices are to play the file from where it is now or to copy it. It
 * reports severity 5, lower than the 9 of the related file problems.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Deploy.DeploymentResolutions;
using static Logging;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Problem class that represents a file that wasn't found on a player, but might be accessible through the network.
    /// </summary>
    public class DeploymentProblemNotFoundPossiblyAccessible : DeploymentProblem
    {
        protected FileInfo _sourceFileInfo;
        protected FileInfo _destFileInfo;

        public FileInfo SourceFileInfo
        {
            get
            {
                return _sourceFileInfo;
            }
        }

        public FileInfo DestFileInfo
        {
            get
            {
                return _destFileInfo;
            }
        }

        
        public DeploymentProblemNotFoundPossiblyAccessible(DeploymentData deploymentData, FileInfo sourceFileInfo, FileInfo destFileInfo, String destRelativeDir,
            PathIterator pathIterator, IPlayerContext context,
            ILevel source, DynamicUrl sourceDynamicUrl) 
            : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            _sourceFileInfo = sourceFileInfo;
            _destFileInfo = destFileInfo;

            // Play-from-current-location is listed first and is built with TruncateDeploymentPath
            // set to false.
            _possibleResolutions.Add( new DeploymentResolutionPlayContentFromCurrentLocation(DeploymentData, sourceFileInfo, pathIterator, context) { TruncateDeploymentPath = false } );
            // The copy resolution receives the same source, destination and relative directory as
            // in the not-accessible case.
            _possibleResolutions.Add( new DeploymentResolutionCopySource(DeploymentData, sourceFileInfo, destFileInfo, destRelativeDir, 
                pathIterator, context) );
        }

        public override string ToString()
        {
            return "Not on player machine, possibly accessible from network.";
        }

        public override String SourceText
        {
            get
            {
                // Uses the source file name followed by the base source text in braces;
                // SourceFileInfo must not be null.
                return SourceFileInfo.Name + " {" + base.SourceText + "}";
            }
        }

        public override String Description
        {
            get
            {
                return "The source file\n\n" + _sourceFileInfo.FullName + "\n\nwas not found on the player machine, but it may be accessible through the network.";
            }
        }

        public override IList<String> GetDisplayParameters()
        {
            var parameters = new List<String>();

            // The single display parameter is the source file's full path.
            parameters.Add(_sourceFileInfo.FullName);

            return parameters;
        }

        public override int Severity
        {
            get
            {
                return 5;
            }
        }
    }
}
