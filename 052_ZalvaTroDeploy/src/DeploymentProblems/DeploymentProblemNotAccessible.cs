/*
 * Represents content reached through a file system path rather than a web location, which player
 * devices may not be able to open. It builds a FileInfo from the source URL's path, offers only an
 * Ignore resolution, and reports severity 9. Equality and hashing depend on the source dynamic URL
 * alone.
 */
using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ZalvaTro.Base;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.Deploy.DeploymentResolutions;
using System.IO;
using ContentManager.Util;
using static Logging;

namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Problem class that represents an object that's accessible in a non-web-published way
    /// </summary>
    public class DeploymentProblemNotAccessible : DeploymentProblem
    {
        public FileInfo SourceFileInfo { get; }

        public DeploymentProblemNotAccessible(DeploymentData deploymentData, PathIterator pathIterator, IPlayerContext context, 
            ILevel source, DynamicUrl sourceDynamicUrl)
            : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            try
            {
                // The FileInfo constructor throws ArgumentException for a path with invalid
                // characters.
                SourceFileInfo = new FileInfo(sourceDynamicUrl.Path);
            }
            catch (ArgumentException e)
            {
                // In that case the path is cleaned, a warning naming both the raw and the cleaned
                // path is logged, and the cleaned name is used instead.
                var cleanFileName = IO.CleanFileName(sourceDynamicUrl.Path);

                Logger.Warn($"Error setting file path for deployment problem for item {source} using the path \"{sourceDynamicUrl.Path}\". Using clean path \"{cleanFileName}\" instead.", e);

                SourceFileInfo = new FileInfo(cleanFileName);
            }

            _possibleResolutions.Add( new DeploymentResolutionIgnore(DeploymentData, SourceFileInfo, pathIterator, context) );
        }

        public override string SourceText
        {
            get
            {
                // The file name comes first and the base source text follows in braces, for
                // example "clip.mp4 {…}".
                return SourceFileInfo.Name + " {" + base.SourceText + "}";
            }
        }

        public override string ToString()
        {
            return "Content stored on the file system may not be accessible to player devices. To ensure accessibility, upload it to e.g. ZALVATRO Cloud.";
        }

        public override string Description
        {
            get
            {
                return "The source file\n\n" + SourceFileInfo.FullName + "\n\nstored on the file system may not be accessible to player devices. To ensure accessibility, upload it to e.g. ZALVATRO Cloud.";
            }
        }

        public override IList<string> GetDisplayParameters()
        {
            var parameters = new List<String>();

            // The only display parameter is the full path of the source file.
            parameters.Add(SourceFileInfo.FullName);

            return parameters;
        }

        public override int Severity
        {
            get
            {
                return 9;
            }
        }

        public override bool Equals(Object obj)
        {
            bool equals = false;
            var that = obj as DeploymentProblemNotAccessible;
            if (that != null)
            {
                // Two problems of this type are equal when EqualsHelpers.ObjectEquals reports
                // their source URLs equal; any other object compares unequal.
                equals = EqualsHelpers.ObjectEquals(this.SourceDynamicUrl, that.SourceDynamicUrl);
            }
            return equals;
        }

        public override int GetHashCode()
        {
            // A null source URL hashes to 0.
            return SourceDynamicUrl?.GetHashCode() ?? 0;
        }
    }
}
