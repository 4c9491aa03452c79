/*
 * Flags a DeployThenUse or UseOnly file whose URL is on this machine's local drive while the
 * player's deployment type is not Custom; the factory's file check raises it in that case. The
 * user can copy the file to the deployment destination or ignore the problem. Its severity of 7
 * ranks it level with missing permissions.
 */
using System.Collections.Generic;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;


namespace ZalvaTro.Deploy.DeploymentProblems
{
    /// <summary>
    /// Used when player is trying to download local files to display on remote machine.
    /// </summary>
    public class DeploymentProblemInvalidBehavior : DeploymentProblem
    {
        protected FileInfo _sourceFileInfo;

        public DeploymentProblemInvalidBehavior(DeploymentData deploymentData, FileInfo sourceFileInfo, FileInfo destFileInfo, PathIterator pathIterator, IPlayerContext context, ILevel source, DynamicUrl sourceDynamicUrl)
            : base(deploymentData, pathIterator, context, source, sourceDynamicUrl)
        {
            _sourceFileInfo = sourceFileInfo;

            // The destination FileInfo already carries the full target path, so null is passed as
            // the relative directory.
            _possibleResolutions.Add(new DeploymentResolutionCopySource(deploymentData, _sourceFileInfo, destFileInfo, null, pathIterator, context));
            _possibleResolutions.Add(new DeploymentResolutionIgnore(deploymentData, null, pathIterator, context));
        }

        public override string ToString()
        {
            return "Player cannot download local file.";
        }

        public override string Description
        {
            get
            {
                return "The source file\n\n" + _sourceFileInfo.FullName + "\n\nis local to this machine, so the player cannot download it.";
            }
        }

        public override int Severity
        {
            get { return 7; }
        }

        public override IList<string> GetDisplayParameters()
        {
            return new List<string> { _sourceFileInfo.FullName };
        }

        public override string SourceText
        {
            get
            {
                string text = base.SourceText;
                // Falls back to the base text alone when no source file was given. Otherwise it
                // prefixes the full path, as in "C:\media\a.jpg {" followed by the base text and a
                // closing brace.
                if (_sourceFileInfo != null)
                {
                    text = _sourceFileInfo.FullName + " {" + base.SourceText + "}";
                }

                return text;
            }
        }
    }
}
