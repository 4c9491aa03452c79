/*
 * Represents a source directory that cannot be accessed. It keeps the raw path string for its
 * texts and offers only an Ignore resolution, passing a FileInfo when the path can be turned into
 * one. It reports severity 9.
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
    /// Problem class that represents a source directory that can't be accessed
    /// (for example if player is on another network).
    /// </summary>
    public class DeploymentProblemSourceDirectoryNotAccessible : DeploymentProblem
    {
        protected String _sourcePath;


        public String SourcePath
        {
            get
            {
                return _sourcePath;
            }
        }


        public DeploymentProblemSourceDirectoryNotAccessible(DeploymentData deploymentData, ILevel source, DynamicUrl sourceDynamicUrl, 
            String sourcePath, PathIterator pathIterator, IPlayerContext context) 
            : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            _sourcePath = sourcePath;

            // sourceFileInfo stays null if the FileInfo constructor throws for any reason, and the
            // Ignore resolution then receives null.
            FileInfo sourceFileInfo = null;
            try
            {
                sourceFileInfo = new FileInfo(sourcePath);
            }
            catch
            {
                // cannot use file info for non-physical file path
            }

            _possibleResolutions.Add( new DeploymentResolutionIgnore(DeploymentData, sourceFileInfo, pathIterator, context) );
        }


        public override String ToString()
        {
            return "Source directory cannot be accessed.";
        }


        public override String SourceText
        {
            get
            {
                // The raw path is used instead of a file name because it may not be a valid file
                // path.
                return _sourcePath + " {" + base.SourceText + "}";
            }
        }


        public override String Description
        {
            get
            {
                return "The source directory" + Environment.NewLine + Environment.NewLine + _sourcePath + Environment.NewLine + Environment.NewLine + "cannot be accessed.";
            }
        }


        public override IList<String> GetDisplayParameters()
        {
            var parameters = new List<String>();

            // The single display parameter is the raw source path.
            parameters.Add(SourcePath);
                   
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
