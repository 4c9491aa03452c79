/*
 * Represents a file that is missing on the player machine and cannot be reached over the network.
 * It holds the source and destination FileInfo objects and offers two resolutions in order: copy
 * the source to the destination, or ignore. It reports severity 9.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Deploy.DeploymentResolutions;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Problem class that represents a file that wasn't found on a player, and is not accessible through the network.
    /// </summary>
    public class DeploymentProblemNotFoundNotAccessible : DeploymentProblem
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


        public DeploymentProblemNotFoundNotAccessible(DeploymentData deploymentData, FileInfo sourceFileInfo, FileInfo destFileInfo, 
            String destRelativeDir, 
            PathIterator pathIterator, IPlayerContext context,
            ILevel source, DynamicUrl sourceDynamicUrl)
            : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            _sourceFileInfo = sourceFileInfo;
            _destFileInfo = destFileInfo;

            // The copy resolution receives the source, the destination and the destination's
            // relative directory, and it is listed first.
            _possibleResolutions.Add( new DeploymentResolutionCopySource(DeploymentData, sourceFileInfo, destFileInfo, destRelativeDir, 
                pathIterator, context) );

            _possibleResolutions.Add( new DeploymentResolutionIgnore(DeploymentData, sourceFileInfo, pathIterator, context) );
        }

        public override String SourceText
        {
            get
            {
                // SourceText reads SourceFileInfo.Name, so the source FileInfo must not be null.
                return SourceFileInfo.Name + " {" + base.SourceText + "}";
            }
        }

        public override String ToString()
        {
            return "Not on player machine, not accessible from network.";
        }

        public override String Description
        {
            get
            {
                return "The source file\n\n" + _sourceFileInfo.FullName + "\n\nwas not found on the player machine, and it is not accessible through the network.";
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
                return 9;
            }
        }
    }
}
