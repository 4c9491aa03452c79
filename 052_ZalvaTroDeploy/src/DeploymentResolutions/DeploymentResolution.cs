using System;
using System.IO;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using static Logging;

namespace ZalvaTro.Deploy.DeploymentResolutions
{
    /// <summary>
    /// Base for one way of handling a deployment problem; a subclass does the work in
    /// UncheckedResolve and sets _success.
    /// </summary>
    public abstract class DeploymentResolution
    {
        protected bool _success;

        protected readonly DeploymentData _deploymentData;

        /// <summary>
        /// The file that will be copied. This would be null for a non-asset deployment problem.
        /// </summary>
        protected FileInfo _sourceInfo;
        public FileInfo SourceInfo { get { return _sourceInfo; } }

        protected readonly PathIterator _pathIterator;

        public abstract string SuccessMessage { get; }
        
        protected readonly IPlayerContext _context;

        /// <summary>
        /// If exception thrown then an error should be reported. 
        /// Catches / wraps and logs all exceptions, allowing Resolve to return a success or failure bool.
        /// </summary>
        protected abstract void UncheckedResolve();

        /// <summary>
        /// If resolution failed (and instance of resolution will contain an error).
        /// </summary>
        public DeploymentError Error { get; set; }

        public bool Success { get { return _success; } }

        public DeploymentResolution(DeploymentData deploymentData, FileInfo sourceInfo, PathIterator pathIterator, IPlayerContext context)
        {
            _deploymentData = deploymentData;
            _sourceInfo = sourceInfo;
            _pathIterator = pathIterator;
            _context = context;
        }
        
        public virtual string Description()
        {
            return ToString();
        }

        /// <summary>
        /// Returns true whenever UncheckedResolve does not throw, even if it never set _success.
        /// </summary>
        public bool Resolve()
        {
            try
            {
                UncheckedResolve();
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception while deploying. Resolution: " + Description(), ex);
                _success = false;
                // The error keeps the short message for display and the full exception text for
                // details.
                Error = new DeploymentError(ex.Message, ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rewrites every file path in the deployment data that matches SourceInfo to newPath; the
        /// match ignores case under the current culture.
        /// </summary>
        protected virtual void FixUpDeploymentPaths(String newPath)
        {
            // The iterator is shared with problem finding, so it is reset before this walk.
            _pathIterator.Reset();
            _pathIterator.IteratePathsDeploymentData(_deploymentData, delegate(
                DynamicUrl location, 
                IPlayerContext iterContext, 
                ref String specifiedPath, 
                String actualPath, 
                object container, 
                ILevel source, 
                bool processDirectories
            ) {
                DynamicUrl resolved = DynamicUrlUtil.GetResolved(location, iterContext);

                if (resolved.DeploymentBehavior == DeploymentBehavior.Reference)
                    return; // Don't attempt to truncate if we're not expecting to copy to deployment folder.

                if (DynamicUrlUtil.IsFile(resolved, iterContext))
                {
                    // The actual path is preferred; the specified path is used only when no actual
                    // path is given.
                    String path = !String.IsNullOrEmpty(actualPath) ? actualPath : specifiedPath;
                    // SourceInfo must not be null here, or the comparison throws.
                    if (String.Equals(this.SourceInfo.FullName, path, StringComparison.CurrentCultureIgnoreCase))
                    {
                        specifiedPath = newPath;
                    }
                }
            });
        }

        public virtual DeploymentBehavior AssociatedBehavior
        {
            get
            {
                return DeploymentBehavior.Duplicate;
            }
        }
		public event EventHandler<DynamicUrlDownloaderProgressEventArgs> FileUploadProgress;

		protected virtual void OnFileUploadProgress(DynamicUrlDownloaderProgressEventArgs e)
		{
			FileUploadProgress?.Invoke(this, e);
		}
	}
}
