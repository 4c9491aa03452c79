/*
 * Describes a file whose deployed copy differs from the source, by size or by last write time, and
 * offers two ways to settle it: copy the source over the deployed file, or play the content from
 * where it is now. The factory calls the static Applies test first and builds this problem only
 * when it returns true. Description and GetDisplayParameters repeat the same checks in the same
 * order, size first and then write time.
 */
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;


namespace ZalvaTro.Deploy.DeploymentProblems
{
    public class DeploymentProblemDifferentVersion : DeploymentProblem
    {
        /// <summary>
        /// The source and deployed files whose sizes and write times every check below compares.
        /// </summary>
        protected FileInfo _sourceFileInfo;
        protected FileInfo _destFileInfo;

        public FileInfo SourceFileInfo
        {
            get { return _sourceFileInfo; }
        }

        public FileInfo DestFileInfo
        {
            get { return _destFileInfo; }
        }

        public DeploymentProblemDifferentVersion(DeploymentData deploymentData, FileInfo sourceFileInfo, FileInfo destFileInfo, string destRelativeDir, PathIterator pathIterator, IPlayerContext context, ILevel source, DynamicUrl sourceDynamicUrl)
            : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            _sourceFileInfo = sourceFileInfo;
            _destFileInfo = destFileInfo;

            // Both resolutions are built before the branch. The branch only decides their order in
            // the list and whether the play-in-place option truncates its deployment path.
            var copyResolution = new DeploymentResolutionCopySource(deploymentData, sourceFileInfo, destFileInfo, destRelativeDir, pathIterator, context);
            var playLocalResolution = new DeploymentResolutionPlayContentFromCurrentLocation(deploymentData, sourceFileInfo, pathIterator, context);

            // A source on a local drive lists copying first, with truncation on. A source anywhere
            // else lists playing in place first, with truncation off.
            if (IO.IsOnLocalDrive(sourceFileInfo.FullName))
            {
                _possibleResolutions.Add(copyResolution);
                playLocalResolution.TruncateDeploymentPath = true;
                _possibleResolutions.Add(playLocalResolution);
            }
            else
            {
                _possibleResolutions.Add(playLocalResolution);
                playLocalResolution.TruncateDeploymentPath = false;
                _possibleResolutions.Add(copyResolution);
            }
        }

        public override string ToString()
        {
            return "Different version on player machine.";
        }

        public override string SourceText
        {
            get
            {
                // For a source named clip.mp4, the text is "clip.mp4 {", then the base text, then
                // a closing brace.
                return SourceFileInfo.Name + " {" + base.SourceText + "}";
            }
        }

        public override string Description
        {
            get
            {
                string description = "The source file\n\n" + SourceFileInfo.FullName + "\n\n";
                if (SourceFileInfo.Length != DestFileInfo.Length)
                {
                    description += "is a different size than the deployment file\n\n" + DestFileInfo.FullName + ".";
                }
                else
                {
                    // Sizes are equal here, so write times decide: a negative result is reported
                    // as the source being older, and a positive one as newer. For two 4096-byte
                    // files where the source was saved later, the result is positive and the
                    // "newer" sentence is appended.
                    int result = IO.CompareLastWriteTime(SourceFileInfo, DestFileInfo);
                    if (result < 0)
                    {
                        description += "is older than the deployment file\n\n" + DestFileInfo.FullName + ".";
                    }
                    else if (result > 0)
                    {
                        description += "is newer than the deployment file\n\n" + DestFileInfo.FullName + ".";
                    }
                    else
                    {
                        // The same size and the same write time leave nothing to report, so the
                        // whole text, including the leading source path, becomes an empty string.
                        description = string.Empty;
                    }
                }

                return description;
            }
        }

        public override IList<string> GetDisplayParameters()
        {
            var parameters = new List<string>();

            parameters.Add(SourceFileInfo.FullName);
            parameters.Add(DestFileInfo.FullName);
            // The list always starts with the source and deployed paths. A third tag names the
            // difference; none is added when sizes and write times both match, which leaves two
            // entries.
            if (SourceFileInfo.Length != DestFileInfo.Length)
            {
                parameters.Add("differentSize");
            }
            else
            {
                int result = IO.CompareLastWriteTime(SourceFileInfo, DestFileInfo);
                if (result < 0)
                {
                    parameters.Add("sourceOlder");
                }
                else if (result > 0)
                {
                    parameters.Add("sourceNewer");
                }
            }
            return parameters;
        }

		/// <summary>
		/// True when the sizes differ, or when the sizes match and the source was written later. A
		/// source of equal size that is older, or has the same write time, does not apply, so the
		/// factory creates no problem of this kind for it.
		/// </summary>
		public static bool Applies(FileInfo sourceInfo, FileInfo destInfo)
		{
			bool doesApply = false;

			if (sourceInfo.Length != destInfo.Length)
			{
				doesApply = true;
			}
			else if (IO.CompareLastWriteTime(sourceInfo, destInfo) > 0)
			{
				doesApply = true;
			}

			return doesApply;
		}

		/// <summary>
		/// Severity 1 is the lowest value among the problem classes shown here.
		/// </summary>
		public override int Severity
        {
            get { return 1; }
        }
    }
}
