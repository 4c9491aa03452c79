using System;
using System.Collections.Generic;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.Services;
using ContentManager.Util;
using ZalvaTro.Deploy.DeploymentResolutions;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using System.IO;
using static Logging;

namespace ZalvaTro.Deploy.DeploymentProblems
{
	public class CopyingContentEventArgs : EventArgs
	{
		public string ContentDescription { get; private set; }

		public CopyingContentEventArgs(string contentDescription)
		{
			ContentDescription = contentDescription;
		}
	}

	/// <summary>
	/// Collects problems for one deployment across Check and CheckMachine calls, and queues
	/// resolutions that need no user choice.
	/// </summary>
	public class DeploymentProblemFactory
    {
		private readonly DeploymentData _deploymentData;
		private IUnsupportedContentChecker ContentChecker { get; }
		public readonly PathIterator PathIterator;

		/// <summary>
		/// Passed through to DeploymentChecker when the machine configuration is tested.
		/// </summary>
		private IDictionary<string, Tuple<string, string>> CredentialsMap { get; set; }
		private bool IsExporting { get; set; }

        private readonly List<DeploymentProblem> _problems = new List<DeploymentProblem>();
        public List<DeploymentProblem> Problems { get { return _problems; } }

		private readonly List<DeploymentResolution> _queuedResolutions = new List<DeploymentResolution>();
		public List<DeploymentResolution> QueuedResolutions { get { return _queuedResolutions; } }

        public DeploymentProblemFactory(DeploymentData deployData, IDictionary<string, Tuple<string, string>> credentialsMap, bool isExporting, IUnsupportedContentChecker contentChecker)
		{
			_deploymentData = deployData;
			CredentialsMap = credentialsMap;
		    IsExporting = isExporting;
			PathIterator = new PathIterator();
			ContentChecker = contentChecker;
		}

		/// <summary>
		/// Iterates through paths of source ILevel and checks for deployment problems
		/// </summary>
		/// <param name="context">Player context of current location/machine to be resolved with path's dynamic directives</param>
		/// <param name="source">Top level contoller whose properties define paths to deployable files</param>
		/// <param name="deploymentContainer"></param>
		/// <returns>Any problems encountered</returns>
		public List<DeploymentProblem> Check(IPlayerContext context, ILevel source, DeploymentContainer deploymentContainer)
        {
            // Collects only this call's problems; they are returned and also appended to the
            // shared Problems list.
            List<DeploymentProblem> problems = new List<DeploymentProblem>();

            // Reset before each walk so no state carries over from an earlier Check.
            PathIterator.Reset();
            // iterates any dynamic directives to be resolved in context
            PathIterator.IteratePathsLevel(context, source,
                delegate(DynamicUrl location, IPlayerContext iterContext, ref string specifiedPath, string actualPath, object container, ILevel level, bool processDirectories)
                {
                    // Download locations, and DeployThenUse and UseOnly files, are checked here;
                    // any other behaviour, and a URL the player only uses, is skipped at this level.
                    var behavior = location.DeploymentBehavior;
                    if (behavior != DeploymentBehavior.Download
                        && behavior != DeploymentBehavior.DeployThenUse
                        && behavior != DeploymentBehavior.UseOnly)
                        return;
                    bool isFile = DynamicUrlUtil.IsFile(location, iterContext);
                    if (behavior != DeploymentBehavior.Download && !isFile)
                        return;

                    // Resolve File
                    //
                    if (!isFile && !location.IsCustomUrl)
                    {
                        location = DynamicUrlUtil.GetResolved(location, iterContext);
                        DeploymentProblem problemFound;
                        // Both paths are set to the downloaded local file so the checks below look
                        // at that copy and not at the URL.
                        actualPath = specifiedPath = deploymentContainer.DownloadToLocalFile(level, location, iterContext, _deploymentData, PathIterator, out problemFound);
                        if (problemFound != null)
                        {
                            problems.Add(problemFound);
                            return; // Don't bother continuing checks because we failed to get the file.
                        }
                    }

					if (!string.IsNullOrEmpty(specifiedPath))
					{
						// prefer actual path over specified
						string localPath = actualPath;
						if (String.IsNullOrEmpty(localPath))
						{
							localPath = specifiedPath;
						}

						// Check directory for deployment problems
						//
						if (Directory.Exists(localPath))
						{
							if (processDirectories)
							{
								// Trims a trailing separator first, since Path.GetFileName returns
								// empty for a path ending in one.
								var destRelativeDir = Path.GetFileName(localPath.TrimEnd(Path.DirectorySeparatorChar));

								var problemsFound = CheckDirectory(level, localPath, location, destRelativeDir, iterContext);
								foreach (var problem in problemsFound)
								{
									problems.Add(problem);
								}
								// Writes back through the ref parameter, which changes the path
								// the iterator goes on using for this entry.
								specifiedPath = Path.GetFileName(destRelativeDir);
							}
						}
						// Check file for deployment problems
						//
						else 
						{
							var problemFound = CheckFile(level, localPath, location, iterContext);
							if (problemFound != null)
							{
								problems.Add(problemFound);
							}
						}
					}
				}
                );
			_problems.AddRange(problems);

            return problems;
        }

		/// <summary>
		/// A null url counts as Download.
		/// </summary>
		private DeploymentBehavior BehaviorFromContainer(DynamicUrl dynamicUrl)
		{
			if (dynamicUrl == null)
				return DeploymentBehavior.Download;
			return dynamicUrl.DeploymentBehavior;
		}

        /// <summary>
        /// Checks to see if the machine is usable as a Signage player.
        /// </summary>
        /// <param name="dataHelper">Used to check user privileges.</param>
        /// <param name="hwnd">The parent Hwnd for any dialogs</param>
        public void CheckMachine(IDataLookupHelper dataHelper, IntPtr hwnd)
        {
			// Every check below uses the single machine returned by FindMachine for this
			// deployment.
			var machine = _deploymentData.FindMachine();
			IPlayerContext context = new BasicContext(machine, _deploymentData);

			// Check user's permission on this machine.
			if (!dataHelper.IsAdministrator && !PermissionsManager.CanDeploy(dataHelper.User, dataHelper.FindMachine(machine.UniqueId), dataHelper))
			{
				var problem = new DeploymentProblemInsufficientPermissions(machine, this);
				_problems.Add(problem);
				return;
			}

			// Check for correct deployment type
			string playerUrl;
			// Stops at the first failing check, so at most one machine problem is added per call.
			if (DeploymentChecker.IsMachineConfiguredForSignage(machine, hwnd, CredentialsMap, out playerUrl) != DeploymentChecker.CheckResult.Success)
			{
				var problem = new DeploymentProblemMachineNotConfigured(_deploymentData, playerUrl, PathIterator, context, machine);
                _problems.Add(problem);
                return;
            }

            // Check for unsupported content types
            CheckUnsupportedContent(machine, context);
        }

        private void CheckUnsupportedContent(Machine machine, IPlayerContext context)
        {
            // With no checker set, no content is reported as unsupported.
            var problemContent = ContentChecker == null ? new HashSet<Content>() : ContentChecker.Check(machine, _deploymentData, IsExporting);
            if (problemContent.Count > 0)
            {
                var problem = new DeploymentProblemUnsupportedContent(_deploymentData, new List<Content>(problemContent), this, context, machine);

                _problems.Add(problem);
            }
        }

        /// <summary>
        /// Checks a directory for deployment problems
        /// </summary>
        /// <param name="source">Used to create necessary DeploymentResolutions</param>
        /// <param name="dirPath">Path of directory to check</param>
        /// <param name="dynamicUrl">Frame this directory resides in that may define DeploymentBehaivor</param>
        /// <param name="destRelativeDir">The deployment subdirectory to which this file was found, if any</param>
        /// <param name="context"></param>
        /// <returns>Any problems encountered</returns>
        private List<DeploymentProblem> CheckDirectory(ILevel source, string dirPath, DynamicUrl dynamicUrl, string destRelativeDir, IPlayerContext context)
        {
            var problems = new List<DeploymentProblem>();

            // Any error in this folder or below adds one not-accessible problem for dirPath and
            // drops problems already found under it.
            try
            {
                string[] sourceDirs = Directory.GetDirectories(dirPath);
                foreach (string sourceDir in sourceDirs)
                {
                    string currRelativeDir = Path.GetFileName(sourceDir);
                    if (!string.IsNullOrEmpty(destRelativeDir))
                    {
                        // Nested folders keep their path relative to the top deployment folder,
                        // for example Media then Media/Logos.
                        currRelativeDir = Path.Combine(destRelativeDir, currRelativeDir);
                    }
                    // Subfolders are walked before the files of this folder.
                    var dirProblems = CheckDirectory(source, sourceDir, dynamicUrl, currRelativeDir, context);
                    problems.AddRange(dirProblems);
                }

                var sourceDirInfo = new DirectoryInfo(dirPath);
                var fileInfos = sourceDirInfo.GetFiles();
                foreach (FileInfo sourceFileInfo in fileInfos)
                {
                    FileAttributes attributes = sourceFileInfo.Attributes;
                    // Hidden and system files are left out of the check.
                    if ((attributes & (FileAttributes.System | FileAttributes.Hidden)) == 0)
                    {
                        string sourceFilePath = sourceFileInfo.FullName;

                        // Files here get this folder's destRelativeDir; subfolders got their own
                        // joined path above.
                        var fileProblem = CheckFile(source, sourceFilePath,
                            dynamicUrl, destRelativeDir, context);
                        if (fileProblem != null)
                        {
                            problems.Add(fileProblem);
                        }
                    }
                }
            }
            catch (Exception)
            {
                var problem = new DeploymentProblemSourceDirectoryNotAccessible(_deploymentData, source, dynamicUrl,
                    dirPath, PathIterator, context);
                problems.Add(problem);
            }
            return problems;
        }

		/// <summary>
		/// Checks a resource for deployment problems (local destination)
		/// </summary>
		/// <param name="source">Used to create necessary DeploymentResolutions</param>
		/// <param name="filePath">Path of file to check</param>
		/// <param name="dynamicUrl">Frame this directory/file resides in that may define DeploymentBehaivor</param>
		/// <param name="context">Used to create necessary DeploymentResolutions</param>
		/// <returns>Any problems encountered</returns>
		private DeploymentProblem CheckFile(ILevel source, string filePath, DynamicUrl dynamicUrl, IPlayerContext context)
		{
			return CheckFile(source, filePath, dynamicUrl, destRelativeDir: null, context: context);
		}

		/// <summary>
		/// Checks a resource for deployment problems (local or remote destination)
		/// </summary>
		/// <param name="source">Used to create necessary DeploymentResolutions</param>
		/// <param name="filePath">Path of file to check</param>
		/// <param name="dynamicUrl">Frame this directory/file resides in that may define DeploymentBehaivor</param>
        /// <param name="destRelativeDir">The deployment subdirectory to which this file was found, if any</param>
		/// <param name="context">Used to create necessary DeploymentResolutions</param>
		/// <returns>Any problems encountered</returns>
		private DeploymentProblem CheckFile(ILevel source, string filePath, DynamicUrl dynamicUrl, string destRelativeDir, IPlayerContext context)
		{
            // Null or empty paths give no problem.
            if (string.IsNullOrEmpty(filePath))
            {
                return null;
            }

        	DeploymentProblem problem = null;
			FileInfo sourceInfo = null;
			try
			{
				// A bad path is logged and leaves sourceInfo null, which is reported as source not
				// found below.
				filePath = Path.GetFullPath(filePath);
				sourceInfo = new FileInfo(filePath);
			}
			catch (Exception e)
			{
				Logger.Warn("Error while checking file path for \"" + filePath + "\".", e);
			}

			try
			{
				if (sourceInfo != null && sourceInfo.Exists)
				{
					// Check for frivolous IOException
					using (var sourceStream = sourceInfo.OpenRead())
					{
					}
				}
			}
			catch (Exception e)
			{
				Logger.Warn("Unable to open \"" + filePath + "\".", e);
				sourceInfo = null;
			}

			var doesntExistOnPlayer = false;
			// For these behaviours the player copy is not compared, since its version may be
			// unknown.
			if (dynamicUrl.DeploymentBehavior == DeploymentBehavior.DeployThenUse || dynamicUrl.DeploymentBehavior == DeploymentBehavior.UseOnly)
			{
				// Don't need to verify a URL if it's only getting used, plus we may not know the current version
				// of the deployed content
				doesntExistOnPlayer = true;
			}

			FileInfo destInfo = doesntExistOnPlayer || sourceInfo == null
				? null
				: DestInfoFromSource(_deploymentData, sourceInfo, destRelativeDir);

			if (sourceInfo == null || !sourceInfo.Exists)
			{
				var destPath = destInfo != null ? destInfo.FullName : null;
				problem = new DeploymentProblemSourceNotFound(_deploymentData, source, dynamicUrl, filePath, destPath, PathIterator, context);

				return problem;
			}
            
            var deploymentType = _deploymentData.FindMachine().DeploymentType;
            // Export deployments count as local; every other deployment type goes to the remote
            // checks.
            bool isMachineLocal = (deploymentType == MachineDeploymentType.Custom);

			// Check for local-only DeployThenUse URLs
			if (!isMachineLocal && doesntExistOnPlayer && dynamicUrl.IsFile() && IO.IsOnLocalDrive(dynamicUrl.Path))
			{
				FileInfo playerDestInfo = DestInfoFromSource(_deploymentData, sourceInfo, destRelativeDir);
				problem = new DeploymentProblemInvalidBehavior(_deploymentData, sourceInfo, playerDestInfo, PathIterator, context, source, dynamicUrl);

				return problem;
			}

			// DeployThenUse and UseOnly stop here with no problem.
			if (!doesntExistOnPlayer)
			{
				problem = isMachineLocal ? CheckDestLocal(source, sourceInfo, destInfo, dynamicUrl, destRelativeDir, context) : CheckDestRemote(source, sourceInfo, destInfo, dynamicUrl, destRelativeDir, context);
			}

        	return problem;
		}

		/// <summary>
		/// Checks for a problem where source is is found on exporting machine but not exporting machine
		/// </summary>
		/// <param name="source"></param>
		/// <param name="sourceInfo">Source file's information</param>
		/// <param name="destInfo">Destination file's information</param>
		/// <param name="dynamicUrl">Frame this directory/file resides in that may define DeploymentBehaivor</param>
        /// <param name="destRelativeDir">The deployment subdirectory to which this file was found, if any</param>
		/// <param name="context">Used to create necessary DeploymentResolutions</param>
		/// <returns>Any problem encountered</returns>
		private DeploymentProblem CheckDestLocal(ILevel source, FileInfo sourceInfo, FileInfo destInfo, DynamicUrl dynamicUrl, string destRelativeDir, IPlayerContext context)
		{
			DeploymentProblem problem = null;
			// Download always queues a copy, as does any behaviour when the destination is
			// missing; destInfo is never null here, because CheckFile computes it whenever this
			// method is called.
			if (BehaviorFromContainer(dynamicUrl) == DeploymentBehavior.Download || !destInfo.Exists)
			{
				var copyResolution = new DeploymentResolutionCopySource(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context);
				_queuedResolutions.Add(copyResolution);
			}
			else if (DeploymentProblemDifferentVersion.Applies(sourceInfo, destInfo))
			{
				problem = new DeploymentProblemDifferentVersion(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context, source, dynamicUrl);
			}
			return problem;
		}

		/// <summary>
		/// Checks for a problem where the destination is on a remote machine (player or "exporting" machine)
		/// </summary>
		/// <param name="source"></param>
		/// <param name="sourceInfo">Source file's information</param>
		/// <param name="destInfo">Destination file's information</param>
		/// <param name="dynamicUrl">Frame this directory/file resides in that may define DeploymentBehaivor</param>
        /// <param name="destRelativeDir">The deployment subdirectory to which this file was found, if any</param>
		/// <param name="context">Used to create necessary DeploymentResolutions</param>
		/// <returns>Any problem encountered</returns>
		private DeploymentProblem CheckDestRemote(ILevel source, FileInfo sourceInfo, FileInfo destInfo, DynamicUrl dynamicUrl, string destRelativeDir, IPlayerContext context)
		{
			DeploymentProblem problem;

			var behavior = BehaviorFromContainer(dynamicUrl);
			// Download queues a copy whenever the target copy differs or is missing; UseOnly never
			// raises a problem here.
			if (destInfo.Exists)
			{
				if (DeploymentProblemDifferentVersion.Applies(sourceInfo, destInfo))
				{
					switch (behavior)
					{
						case DeploymentBehavior.Download:
							var copyResolution = new DeploymentResolutionCopySource(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context);
							_queuedResolutions.Add(copyResolution);
							problem = null;
							break;
						case DeploymentBehavior.UseOnly:
							problem = null;
							break;
						default:
							problem = new DeploymentProblemDifferentVersion(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context, source, dynamicUrl);
							break;
					}
				}
				else
				{
					// An identical copy is already on the player, so it is queued to play from
					// where it is, with the deployment path truncated.
					var playLocalResolution = new DeploymentResolutionPlayContentFromCurrentLocation(_deploymentData, sourceInfo, PathIterator, context);
					playLocalResolution.TruncateDeploymentPath = true;
					_queuedResolutions.Add(playLocalResolution);
					problem = null;
				}
			}
			else if (IO.IsOnLocalDrive(sourceInfo.FullName))
			{
				if (behavior == DeploymentBehavior.Download)
				{
					var copyResolution = new DeploymentResolutionCopySource(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context);
					_queuedResolutions.Add(copyResolution);
					problem = null;
				}
				else
				{
					problem = new DeploymentProblemNotFoundNotAccessible(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context, source, dynamicUrl);
				}
			}
			else
			{
				switch (behavior)
				{
					case DeploymentBehavior.Download:
						var copyResolution = new DeploymentResolutionCopySource(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context);
						_queuedResolutions.Add(copyResolution);
						problem = null;
						break;
					case DeploymentBehavior.UseOnly:
						problem = null;
						break;
					default:
						// A source that is not on a local drive may be reachable from the player,
						// so a separate problem type is used.
						problem = new DeploymentProblemNotFoundPossiblyAccessible(_deploymentData, sourceInfo, destInfo, destRelativeDir, PathIterator, context, source, dynamicUrl);
						break;
				}
			}
			return problem;
		}

		public bool MultiplePossibleResolutionsExist
		{
			get 
			{
                // True if any problem offers more than one possible resolution.
                foreach (DeploymentProblem problem in _problems)
				{
					if (problem.PossibleResolutions.Count > 1)
						return true;
				}
				return false;
			}
		}

        public event EventHandler<DynamicUrlDownloaderProgressEventArgs> FileUploadProgress;

        protected virtual void OnFileUploadProgress(DynamicUrlDownloaderProgressEventArgs e)
        {
            FileUploadProgress?.Invoke(this, e);
        }

		/// <summary>
		/// Resolve deployment problems that could be put off until a more appropriate time (unlike deploying a
		/// file not yet on the player, which is more time-critical for the Signage session)
		/// </summary>
        /// <param name="isCanceled">Whether deployment should stop</param>
        public void ResolveQueuedResolutions(Deployment depl, ref bool isCanceled)
		{
			foreach (var resolution in QueuedResolutions)
			{
				if (isCanceled)
				{
					break;
				}

                // The handler is removed in finally so a throwing resolution does not stay
                // subscribed.
                resolution.FileUploadProgress += resolution_FileUploadProgress;
                var success = false;
                try
                {
                    success = resolution.Resolve();
                }
                finally
                {
                    resolution.FileUploadProgress -= resolution_FileUploadProgress;
                }

                if (!success)
                {
                    depl.Error = resolution.Error;
                    break;
                }
            }
            QueuedResolutions.Clear();
		}

        private void resolution_FileUploadProgress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            OnFileUploadProgress(e);
        }

		/// <summary>
		/// Need this for the Connect tab (it may check the machine and wipe out resolutions from above)
		/// </summary>
		public bool SkipDeploymentToMachine { get; set; }

	    public bool HasMachineNotConfiguredError
	    {
	        get
	        {
	            foreach (var problem in Problems)
	            {
	                if (problem is DeploymentProblemMachineNotConfigured)
	                    return true;
	            }
	            return false;
	        }
	    }

        /// <summary>
		/// Creates a file information object based on source info and destination file path.
		/// </summary>
		/// <param name="deploymentData">used for getting current machine</param>
		/// <param name="sourceInfo">resource to be copied</param>
		/// <param name="destRelativeDir"></param>
		/// <returns>Where the source will be copied to</returns>
		private static FileInfo DestInfoFromSource(DeploymentData deploymentData, FileInfo sourceInfo, string destRelativeDir)
		{
			string contentPath = Deployment.ContentPath(deploymentData.FindMachine());

			if (!string.IsNullOrEmpty(destRelativeDir))
			{
				contentPath = Path.Combine(contentPath, destRelativeDir);
			}

			string destFilePath = Path.Combine(contentPath, sourceInfo.Name);
            return new FileInfo(destFilePath);
		}
	}
}
