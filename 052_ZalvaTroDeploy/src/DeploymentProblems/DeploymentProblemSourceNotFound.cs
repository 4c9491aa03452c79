/*
 * Represents a source file that cannot be found. Its texts, display parameters and severity each
 * call File.Exists on the destination path at the moment they are read, so they can change between
 * calls as the deployed file appears or disappears. It offers only an Ignore resolution.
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
    /// Problem class that represents a source file that cannot be found.
    /// </summary>
    public class DeploymentProblemSourceNotFound : DeploymentProblem
    {
        protected String _sourcePath;
        protected String _destPath;

        public String SourcePath
        {
            get
            {
                return _sourcePath;
            }
        }

        public String DestPath
        {
            get
            {
                return _destPath;
            }
        }


        public DeploymentProblemSourceNotFound(DeploymentData deploymentData, ILevel source, DynamicUrl sourceDynamicUrl, String sourcePath, String destPath, 
            PathIterator pathIterator, IPlayerContext context) : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            _sourcePath = sourcePath;
            _destPath = destPath;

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
            String ret = "Source file not found";
            // The message says the deployment file exists only when a destination path is set and
            // that file is on disk.
            if (!String.IsNullOrEmpty(DestPath) && File.Exists(DestPath))
            {
                ret += ", but deployment file exists.";
            }
            else
            {
                ret += ".";
            }

            return ret;
        }

        public override String SourceText
        {
            get
            {
                return _sourcePath + " {" + base.SourceText + "}";
            }
        }

        public override String Description
        {
            get
            {
                String ret = "The source file" + Environment.NewLine + Environment.NewLine + _sourcePath + Environment.NewLine + Environment.NewLine + "was not found";
                if (!String.IsNullOrEmpty(DestPath) && File.Exists(DestPath))
                {
                    // Names the existing deployment file so the user can see that a deployed copy
                    // is still present.
                    ret += ", but the deployment file " + DestPath + " exists.";
                }
                else
                {
                    ret += ".";
                }

                return ret;
            }
        }

        public override IList<String> GetDisplayParameters()
        {
            IList<String> parameters = new List<String>();

            parameters.Add(SourcePath);
            // A null destination becomes an empty string, so the list always has three entries:
            // source, destination and a status flag.
            parameters.Add(DestPath ?? String.Empty);
            if (!String.IsNullOrEmpty(DestPath) && File.Exists(DestPath))
            {
                // The third entry is "targetExists" or "targetNotFound", using the same existence
                // check as the texts.
                parameters.Add("targetExists");
            }
            else
            {
                parameters.Add("targetNotFound");
            }

            return parameters;
        }


        public override int Severity
        {
            get
            {
                // Returns 10 only when a destination path is set and no file exists there, and 3
                // otherwise. For example, a null DestPath gives 3, and a set DestPath with no file
                // on disk gives 10.
                if (!String.IsNullOrEmpty(DestPath) && !File.Exists(DestPath))
                {
                    return 10;
                }
                else
                {
                    return 3;
                }
            }
        }
    }
}
