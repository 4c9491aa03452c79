/*
 * Resolves a problem by copying the source file into the player's new deployment content folder,
 * then rewriting each matching path in the deployment data to point at the copy relative to that
 * folder. The copy runs through FileCopyRoutines, whose callback forwards byte counts as
 * FileUploadProgress events. Resolve in the base class catches any exception from the copy or the
 * rewrite and reports failure.
 */
using System;
using System.IO;
using ContentManager.DataModel;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using static Logging;

namespace ZalvaTro.Deploy.DeploymentResolutions
{
    public class DeploymentResolutionCopySource : DeploymentResolution
    {
        public FileInfo DestInfo { get; }

        /// <summary>
        /// Optional subfolder under the deployment content folder; when it is empty, the copy lands
        /// directly in that folder.
        /// </summary>
        public string DestRelativeDir { get; }

        public DeploymentResolutionCopySource(DeploymentData deploymentData, FileInfo sourceInfo, FileInfo destInfo, string destRelativeDir, PathIterator pathIterator, IPlayerContext context) : base(deploymentData, sourceInfo, pathIterator, context)
        {
            DestInfo = destInfo;
            DestRelativeDir = destRelativeDir;
        }

        /// <summary>
        /// A null source or destination shows as nothing between the quotes, because String.Concat
        /// treats null as empty.
        /// </summary>
        public override string Description()
        {
            return String.Concat("Copy resource from \"", _sourceInfo == null ? null : _sourceInfo.ToString(), "\" to \"", DestInfo == null ? null : DestInfo.ToString(), "\".");
        }

        public override string ToString()
        {
            return "Copy content to player machine";
        }

        protected override void UncheckedResolve()
        {
            // The target folder depends on the machine in the deployment data; DestRelativeDir, if
            // given, is created below it first so the copy has a folder to land in.
            String destPath = Deployment.NewDeploymentContentPath(_deploymentData.FindMachine());

            if (!String.IsNullOrEmpty(DestRelativeDir))
            {
                destPath = System.IO.Path.Combine(destPath, DestRelativeDir);
                IO.EnsureDirectoryExists(destPath);
            }

            // The copy takes DestInfo's name, and the rewritten paths below take the same name,
            // so a rename leaves them matching.
            FileInfo destInfo = new FileInfo(System.IO.Path.Combine(destPath, DestInfo.Name));

            this.Copy(SourceInfo, destInfo);

            // Matches on the original full source path, so paths pointing at other files are left
            // as they are.
            TruncateDeploymentPaths(SourceInfo.FullName);

            // Reached only if both the copy and the path rewrite returned without throwing.
            _success = true;
        }

        /// <summary>
        /// Example: paths equal to fullPath C:\x\a.png, with DestInfo name "b.png" and DestRelativeDir
        /// "img", become img\b.png; without a relative dir they become b.png.
        /// </summary>
        protected virtual void TruncateDeploymentPaths(string fullPath)
        {
            var truncatedPath = DestInfo.Name;
            if (!string.IsNullOrEmpty(DestRelativeDir))
                truncatedPath = System.IO.Path.Combine(DestRelativeDir, truncatedPath);

            _pathIterator.Reset();
            _pathIterator.IteratePathsDeploymentData(_deploymentData, delegate (
                DynamicUrl location, 
                IPlayerContext context, 
                ref string specifiedPath, 
                string actualPath, 
                object container, 
                ILevel source, 
                bool processDirectories
            ) {
                DynamicUrl resolved = DynamicUrlUtil.GetResolved(location, context);

                // Only file locations count, and Reference and Kernel behaviors are excluded, so
                // their paths keep their original form.
                if (DynamicUrlUtil.IsFile(resolved, context) && 
                        resolved.DeploymentBehavior != DeploymentBehavior.Reference &&
                        resolved.DeploymentBehavior != DeploymentBehavior.Kernel)
                {
                    // The actual path is used when present; the comparison ignores case, so
                    // C:\X\A.PNG matches c:\x\a.png.
                    string path = !String.IsNullOrEmpty(actualPath) ? actualPath : specifiedPath;
                    if (fullPath.Equals(path, StringComparison.CurrentCultureIgnoreCase))
                        specifiedPath = truncatedPath;
                }
            });
        }

        /// <summary>
        /// Cached by Copy before the copy starts so the progress callback can report a total.
        /// </summary>
        private long _sourceFileLengthInBytes;
        public override string SuccessMessage
        {
            get {
                return "Content copied successfully.";
            }
        }

        public override DeploymentBehavior AssociatedBehavior
        {
            get
            {
                return DeploymentBehavior.Duplicate;
            }
        }

        private void Copy(FileInfo srcInfo, FileInfo destInfo)
		{
			_sourceFileLengthInBytes = srcInfo.Length;
			
			FileCopyRoutines.CopyFile(srcInfo, destInfo, CopyFileOptions.None, CopyProgressCallback);
		}

		/// <summary>
		/// Reports the length cached in Copy as the total, not the callback's totalFileSize; for
		/// example, 512 of 2048 bytes of a.png produces an event with those numbers and the name
		/// a.png. It always returns Continue, so progress reporting never stops the copy.
		/// </summary>
		private CopyFileCallbackAction CopyProgressCallback(FileInfo source, FileInfo destination, object state, long totalFileSize, long totalBytesTransferred)
		{
            DynamicUrlDownloaderProgressEventArgs eventArgs = new DynamicUrlDownloaderProgressEventArgs(totalBytesTransferred, _sourceFileLengthInBytes, SourceInfo.Name);
            OnFileUploadProgress(eventArgs);

			return CopyFileCallbackAction.Continue;
		}
	}
}
