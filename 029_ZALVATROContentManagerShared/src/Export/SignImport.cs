using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.Deployment;
using ZalvaTro.WebServicesShared;
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.DataModel.Apps;
using ContentManager.Services;
using ContentManager.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using static Logging;

namespace ZALVATRO.ContentManagerShared.Export
{
    /// <summary>
    /// Imports a sign app that are in sign packages and signconfigs.
    /// </summary>
    public class SignImport : ZALVATRO.Import.BaseImport
    {
        #region Instance Variables

        /// <summary>
        /// Used only to fetch manifests for apps that arrive without one.
        /// </summary>
        private readonly ZalvaTro.Download.Cache.ICachedDocumentRequester _cachedDocumentRequester;

        // _hasDeploymentData is used to avoid evaluating the file contents more than once if no deployment data was
        // found.
        private bool _hasDeploymentData;
        /// <summary>
        /// Used to exclude the deployment file from _entries.
        /// </summary>
        private string _deploymentDataEntryName;
        private DeploymentData _deploymentData;
        /// <summary>
        /// Set only when a deployment entry is found, and stays unset otherwise.
        /// </summary>
        private ZALVATRO.Import.ResourcePath _parentDir;

        /// <summary>
        /// The entries to be exported, mapped against their path relative to <see cref="_parentDir"/>.
        /// </summary>
        private Dictionary<ZALVATRO.Import.ResourcePath, ZipArchiveEntry> _entries;

        /// <summary>
        /// The paths to which files in the archive will be exported, mapped against their path in the archive (relative
        /// to <see cref="_parentDir"/>).
        /// </summary>
        private Dictionary<ZALVATRO.Import.ResourcePath, string> _outputPaths;

        /// <summary>
        /// Keyed by source path. A later conflict for the same key replaces the earlier one.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<ZALVATRO.Import.ResourcePath, Conflict> _pathConflicts =
            new System.Collections.Generic.Dictionary<ZALVATRO.Import.ResourcePath, Conflict>();

        /// <summary>
        /// Keyed by content unique id. Entries exist only for content already present in the
        /// target.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<Guid, Conflict> _contentConflicts =
            new System.Collections.Generic.Dictionary<Guid, Conflict>();

        private readonly System.Collections.Generic.Dictionary<Guid, Conflict> _templateConflicts =
            new System.Collections.Generic.Dictionary<Guid, Conflict>();

        private readonly System.Collections.Generic.Dictionary<Guid, Conflict> _appConflicts =
            new System.Collections.Generic.Dictionary<Guid, Conflict>();

        /// <summary>
        /// Items that failed validation. They are reported with the conflicts but get no
        /// resolution.
        /// </summary>
        private readonly System.Collections.Generic.List<ILevel> _errors = new System.Collections.Generic.List<ILevel>();
        #endregion

        #region Constructors

        public SignImport(string filePath, IDataProviderService dataHelper, Location location,
                          ZalvaTro.Download.Cache.ICachedDocumentRequester cachedDocumentRequester)
            : base(filePath)
        {

            if (dataHelper == null)
                throw new ArgumentNullException("dataHelper");
            DataHelper = dataHelper;

            if (location == null)
                throw new ArgumentNullException("location");
            Location = location;

            if (cachedDocumentRequester == null)
                throw new ArgumentNullException("cachedDocumentRequester");
            _cachedDocumentRequester = cachedDocumentRequester;
        }
        #endregion



        #region Instance Properties

        /// <summary>
        /// A helper providing data for the export.
        /// </summary>
        /// <remarks>
        /// Do NOT change this instance!
        /// </remarks>
        private IDataProviderService DataHelper { get; }

        /// <summary>
        /// The location to where the content will be placed.
        /// </summary>
        private Location Location { get; }
        #endregion

        #region Events

        /// <summary>
        /// Fires when the configuration data has been fetched and the export directory needs to be determined.
        /// </summary>
        public event EventHandler<DirectoryNeededEventArgs> DirectoryNeeded;

        private void OnDirectoryNeeded(DirectoryNeededEventArgs e)
        {
            DirectoryNeeded?.Invoke(this, e);
        }

        /// <summary>
        /// Fires when data is found that is either already present in the service or that has unreferenced URLs.
        /// </summary>
        public event EventHandler<ConflictsDetectedEventArgs> ConflictsDetected;

        private void OnConflictsDetected(ConflictsDetectedEventArgs e)
        {
            ConflictsDetected?.Invoke(this, e);
        }

        #endregion

        #region Instance Methods
        #region Protected Methods

        /// <summary>
        /// Computed on first access. This is null when the archive has no deployment entry or the
        /// scan was cancelled.
        /// </summary>
        private DeploymentData DeploymentData
        {
            get
            {
                lock (_lock)
                {
                    ComputeDeploymentData();
                    return _deploymentData;
                }
            }
        }

        #endregion

        #region Private Methods

        private bool HasAppManifest()
        {
            lock (_lock)
            {
                Regex pathMatcher = ZALVATRO.Import.ResourcePath.FileMatcher("Manifest.xml");

                foreach (ZipArchiveEntry e in SourceZipFile.Entries)
                {
                    string filePath;

                    if (ZALVATRO.Import.ResourcePath.TryMatchFile(e.FullName, pathMatcher, out filePath))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private void ComputeDeploymentData()
        {
            lock (_lock)
            {
                // The flag is set before the scan. A cancelled scan, an archive without a
                // deployment entry or a failed deserialization is never retried, and
                // DeploymentData then stays null.
                if (_hasDeploymentData)
                    return;

                _hasDeploymentData = true;

                ZipArchiveEntry entry = null;
                Regex deploymentPathMatcher = ZALVATRO.Import.ResourcePath.FileMatcher("Deployment.xml");
                Regex newDeploymentPathMatcher = ZALVATRO.Import.ResourcePath.FileMatcher("NewDeployment.xml");

                foreach (ZipArchiveEntry e in SourceZipFile.Entries)
                {
                    if (IsCancellationPending())
                        return;

                    string filePath;
                    // The first archive entry matching either name wins. Deployment.xml is not
                    // preferred over a NewDeployment.xml that comes earlier in the archive.
                    if (ZALVATRO.Import.ResourcePath.TryMatchFile(e.FullName, deploymentPathMatcher, out filePath) ||
                        ZALVATRO.Import.ResourcePath.TryMatchFile(e.FullName, newDeploymentPathMatcher, out filePath))
                    {
                        entry = e;
                        // _parentDir is the base that ComputeEntries makes entry keys relative to,
                        // so ComputeDeploymentData must run before ComputeEntries.
                        _parentDir = new ZALVATRO.Import.ResourcePath(filePath);
                        break;
                    }
                }

                if (entry != null)
                {
                    _deploymentDataEntryName = entry.FullName;
                    using (Stream stream = entry.Open())
                    {
                        _deploymentData = new XmlSerializer<DeploymentData>().FromStream(stream);
                    }
                    // References are resolved against the loaded data itself, not against the
                    // target service.
                    _deploymentData.Company.UpdateReferences(_deploymentData, false);
                }
            }
        }

        private void ComputeEntries()
        {
            lock (_lock)
            {
                // A non-null dictionary counts as computed. If cancellation interrupts the loop,
                // the partly filled dictionary is kept.
                if (_entries != null)
                    return;

                _entries = new Dictionary<ZALVATRO.Import.ResourcePath, ZipArchiveEntry>();
                ZALVATRO.Import.ResourcePath contentPath = ZALVATRO.Import.ResourcePath.Combine(_parentDir, new ZALVATRO.Import.ResourcePath("Content"));

                // The deployment file itself is not exported. When no deployment entry was found,
                // every entry is kept.
                foreach (ZipArchiveEntry entry in SourceZipFile.Entries.Cast<ZipArchiveEntry>().Where(e => e.FullName != _deploymentDataEntryName))
                {
                    if (IsCancellationPending())
                        return;

                    ZALVATRO.Import.ResourcePath entryPath = new ZALVATRO.Import.ResourcePath(entry.FullName);
                    // Entries under Content are keyed relative to Content and all others relative
                    // to _parentDir. Two entries with the same relative key collapse, and the
                    // later one wins.
                    ZALVATRO.Import.ResourcePath parentPath = (entryPath.IsSubdirectoryOf(contentPath) ? contentPath : _parentDir);
                    _entries[entryPath.CreateRelativeTo(parentPath)] = entry;
                }
            }
        }

        /// <summary>
        /// Imports an app from a sign package into the <see cref="DataHelper"/>.
        /// </summary>
        /// <returns>Null if the import is cancelled. Otherwise a tuple containing the machine created in the import, a
        /// list of all the content that was imported, a list of all the templates that were imported and a list of all
        /// <see cref="SignApp"/>s that were imported.</returns>
        public System.Tuple<Machine, System.Collections.Generic.IEnumerable<Content>, System.Collections.Generic.IEnumerable<FormatTemplate>, System.Collections.Generic.IEnumerable<SignApp>> PerformImport()
        {
            // Progress plan: Import reaches 25 (5, then 10+5+5 from the conflict checks).
            // CopyFiles adds 40 to reach 65, progress jumps to 80, and the add steps contribute
            // 10+5+5 to reach 100.
            CopyFiles(40);

            if (IsCancellationPending())
                return null;

            Progress = 80;

            // Cancellation is disabled once files are written. The add steps below never check for
            // it.
            CanCancel = false;

            IEnumerable<Content> addedContent = AddContents(DataHelper, 10);
            IEnumerable<FormatTemplate> addedTemplates = AddTemplates(DataHelper, 5);
            IEnumerable<SignApp> addedAppDatas = AddApps(DataHelper, 5);

            // Import has already rejected data without a first machine.
            Machine machine = DeploymentData.Company.Machines.First();
            ExternallyReferencedLevel.FixParentRefsOfKids(machine);
            // The player added to Location is a copy, not the deserialized machine.
            Machine machineCopy = BaseLevel.CopyLevel<Machine>(machine);
            SaveToWorkflowHelper.SetWorkflowStatusOnScheduledAppConfigurations(machineCopy, DataHelper.Settings.WorkflowEnabled);

            // Local machines are switched to CloudApp, and every other deployment type is kept.
            if (machineCopy.DeploymentType == MachineDeploymentType.Local)
            {
                machineCopy.DeploymentType = MachineDeploymentType.CloudApp;
            }

            Location.AddPlayer(machineCopy);

            Logging.Logger.InfoFormat("Completed sign import");

            // References are refreshed once everything has been added, so links to the new items
            // resolve.
            DataHelper.Company.UpdateReferences(DataHelper, false);
            Progress = 100;
            return Tuple.Create(machineCopy, addedContent, addedTemplates, addedAppDatas);
        }

        private void ComputeOutputPaths()
        {
            lock (_lock)
            {
                if (_outputPaths != null)
                    return;

                _outputPaths = new Dictionary<ZALVATRO.Import.ResourcePath, string>();

                string directory = null;

                var conflictingPaths = new HashSet<ZALVATRO.Import.ResourcePath>();

                var pathIterator = new PathIterator();

                pathIterator.IteratePathsDeploymentData(DeploymentData, (DynamicUrl resourceLocation, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
                {
                    if (IsCancellationPending())
                        return;

                    DynamicUrl resolvedResourceLocation = DynamicUrlUtil.GetResolved(resourceLocation, context);
                    if (!DynamicUrlUtil.IsFile(resolvedResourceLocation, context))  // skip non-file paths
                        return;

                    var sourcePath = new ZALVATRO.Import.ResourcePath(resolvedResourceLocation.Path);

                    // ignore paths not in the package
                    if (!_entries.Keys.Any(entryPath => entryPath.IsSubdirectoryOf(sourcePath)))
                        return;

                    // The directory is requested lazily, on the first path that lies in the
                    // package. If the user cancels, this path is skipped and directory stays null,
                    // so DirectoryNeeded fires again for the next such path.
                    if (directory == null && !TryGetDirectory(out directory))
                        return;

                    // The event was not cancelled but supplied no directory. The path is recorded
                    // as unavailable, with Ignore as the only resolution, and is left out of
                    // _outputPaths, so CopyFiles never touches it.
                    if (directory == null)
                    {
                        // Ignore is the default and only resolution offered.
                        _pathConflicts[sourcePath] = new Conflict(sourcePath, null, ConflictType.ItemUnavailable, ResolutionType.Ignore,
                                                                  new[] { ResolutionType.Ignore });
                        conflictingPaths.Add(sourcePath);
                        return;
                    }

                    string officialPath = Path.Combine(directory, sourcePath.NormalizedPath);

                    // conflictingPaths keeps a repeated callback for the same source path from
                    // replacing a conflict that was already recorded, including an unavailable
                    // one.
                    if (!conflictingPaths.Contains(sourcePath))
                    {
                        if (File.Exists(officialPath) || Directory.Exists(officialPath))
                        {
                            // An existing file or directory offers every ResolutionType,
                            // defaulting to Ignore.
                            _pathConflicts[sourcePath] = new Conflict(officialPath, null, ConflictType.ItemExists,
                                                                      ResolutionType.Ignore,
                                (ResolutionType[])Enum.GetValues(typeof(ResolutionType)));
                            conflictingPaths.Add(sourcePath);
                        }
                    }
                    // The path is recorded and the model path rewritten to the target even when a
                    // conflict exists. CopyFiles later skips, overwrites or renames it according
                    // to the chosen resolution.
                    specifiedPath = _outputPaths[sourcePath] = officialPath;
                });
            }
        }

        /// <summary>
        /// Attempts to retrieve the directory to which files should be exported from the user by fireing the <see
        /// cref="DirectoryNeeded"/> event.
        /// </summary>
        private bool TryGetDirectory(out string directory)
        {
            DirectoryNeededEventArgs e = new DirectoryNeededEventArgs();
            OnDirectoryNeeded(e);

            // ProcessCancelEventArgs returns true when the handler cancelled. directory is then
            // null and the method returns false.
            bool success = !ProcessCancelEventArgs(e);
            directory = success ? e.Directory : null;

            return success;
        }

        /// <summary>
        /// Checks the content in the export set to see if any conflicts between the existing content in
        /// <paramref name="dataHelper"/> and the content in the export. If so, it adds the content to <see
        /// cref="_contentConflicts"/>.
        /// </summary>
        /// <param name="dataHelper">The data provider with which the check occurs.</param>
        /// <param name="allResolutions">All available resolutions for a conflict so that null resolutions are
        /// allowed.</param>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        private void ComputeContentConflicts(IDataProviderService dataHelper, ResolutionType[] allResolutions,
            int taskProgressSize)
        {
            lock (_lock)
            {
                Content[] content = DeploymentData.AvailableContent;
                int initialProgress = Progress;

                if (!content.Any())
                {
                    Progress = initialProgress + taskProgressSize;
                    return;
                }

                var containerMap = new Dictionary<Guid, ContentCategory>();

                // Maps each sub-content id to its owning category so that Parent can be set before
                // validation.
                foreach (ContentCategory cat in content.OfType<ContentCategory>())
                    foreach (KeyValuePair<string, Guid> kvSubEntry in cat.Contents)
                        containerMap[kvSubEntry.Value] = cat;

                double progress = initialProgress;
                // Equal share per item, e.g. 10 over 4 items is 2.5 each. Skipped sub-content does
                // not advance, but the final assignment below still lands on the full amount.
                double taskIncrement = (double)taskProgressSize / content.Length;

                foreach (Content item in content)
                {
                    if (IsCancellationPending())
                        return;

                    // Sub-content is validated through its parent, not on its own.
                    if (item is ISubContent)
                        continue;

                    if (containerMap.ContainsKey(item.UniqueId))
                    {
                        item.Parent = containerMap[item.UniqueId];
                    }

                    // Only content that already exists in the target can conflict. New content is
                    // added without a check.
                    if (dataHelper.FindContent(item.UniqueId) != null)
                    {
                        bool hasErrors;
                        Conflict temp = ImportValidator.CanImportContentOrTemplate(dataHelper, item, allResolutions, out hasErrors);
                        // An error takes precedence, and such an item never becomes a conflict.
                        if (hasErrors)
                        {
                            _errors.Add(item);
                        }
                        else if (temp != null)
                        {
                            _contentConflicts[item.UniqueId] = temp;
                        }
                    }

                    progress += taskIncrement;
                    Progress = (int)Math.Round(progress);
                }

                Progress = initialProgress + taskProgressSize;
            }
        }

        /// <summary>
        /// Checks the templates in the export set to see if any conflicts between the existing templates in
        /// <paramref name="dataHelper"/> and the content in the export. If so, it adds the template to <see
        /// cref="_templateConflicts"/>.
        /// </summary>
        /// <param name="dataHelper">The data provider with which the check occurs.</param>
        /// <param name="allResolutions">All available resolutions for a conflict so that null resolutions are
        /// allowed.</param>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        private void ComputeTemplateConflicts(IDataProviderService dataHelper, ResolutionType[] allResolutions,
            int taskProgressSize)
        {
            lock (_lock)
            {
                DeploymentData deploymentData = DeploymentData;

                FormatTemplate[] templates = deploymentData.AvailableTemplates;
                int initialProgress = Progress;

                if (templates.Any())
                {
                    double progress = initialProgress;
                    double taskIncrement = (double)taskProgressSize / templates.Length;

                    foreach (FormatTemplate template in templates)
                    {
                        if (IsCancellationPending())
                            return;


                        // References are updated against the imported data before the template is
                        // validated.
                        template.UpdateReferences(deploymentData);
                        bool hasErrors;
                        Conflict temp = ImportValidator.CanImportContentOrTemplate(dataHelper, template, allResolutions, out hasErrors);

                        if (hasErrors)
                        {
                            _errors.Add(template);
                        }
                        else if (temp != null)
                        {
                            _templateConflicts[template.UniqueId] = temp;
                        }

                        progress += taskIncrement;
                        Progress = (int)Math.Round(progress);
                    }
                }

                Progress = initialProgress + taskProgressSize;
            }
        }

        /// <summary>
        /// Checks the apps in the export set to see if any conflicts between the existing templates in
        /// <paramref name="dataHelper"/> and the content in the export. If so, it adds the template to <see
        /// cref="_appConflicts"/>.
        /// </summary>
        /// <param name="dataHelper">The data provider with which the check occurs.</param>
        /// <param name="allResolutions">All available resolutions for a conflict so that null resolutions are
        /// allowed.</param>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        private void ComputeAppConflicts(IDataProviderService dataHelper, ResolutionType[] allResolutions,
            int taskProgressSize)
        {
            lock (_lock)
            {
                SignApp[] apps = DeploymentData.AvailableApps;
                int initialProgress = Progress;
                if (apps.Any())
                {
                    double progress = initialProgress;
                    double taskIncrement = (double)taskProgressSize / apps.Length;

                    foreach (SignApp app in apps)
                    {
                        if (IsCancellationPending())
                            return;

                        bool hasErrors;
                        // Unlike content, every app is validated, whether or not it already exists
                        // in the target.
                        Conflict temp = ImportValidator.CanImportApp(dataHelper, app, allResolutions, out hasErrors);

                        if (hasErrors)
                        {
                            _errors.Add(app);
                        }
                        else if (temp != null)
                        {
                            _appConflicts[app.UniqueId] = temp;
                        }

                        progress += taskIncrement;
                        Progress = (int)Math.Round(progress);
                    }
                }

                Progress = initialProgress + taskProgressSize;
            }
        }

        /// <summary>
        /// Copies the files. Assumes that all necessary conflict resolution has been done.
        /// </summary>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        private void CopyFiles(int taskProgressSize)
        {
            lock (_lock)
            {
                int initialProgress = Progress;
                double progress = initialProgress;

                // stores a mapping from old directory to new directory for moved directories
                var copiedPaths = new Dictionary<string, string>();

                // copy the bulk of the items
                foreach (KeyValuePair<ZALVATRO.Import.ResourcePath, string> file in _outputPaths)
                {
                    if (IsCancellationPending())
                        return;

                    ZALVATRO.Import.ResourcePath sourcePath = file.Key;
                    string destPath = file.Value;

                    Conflict conflict;

                    // Only paths with a recorded conflict are switched on. Paths without one are
                    // written unconditionally.
                    if (_pathConflicts.TryGetValue(sourcePath, out conflict))
                    {
                        switch (conflict.Resolution)
                        {
                            case ResolutionType.Replace:
                                break;
                            case ResolutionType.Ignore:
                                continue;   // ignore since nothing to do
                            case ResolutionType.Copy:
                                string oldDestPath = destPath;
                                do
                                {
                                    // The loop appends "Copy" before the extension until the name
                                    // is free, e.g. "a.png" becomes "aCopy.png", then
                                    // "aCopyCopy.png". The mapping is keyed by the first
                                    // destination, so only the final free name survives.
                                    destPath = Path.Combine(Path.GetDirectoryName(destPath), Path.GetFileNameWithoutExtension(destPath) + "Copy" + Path.GetExtension(destPath));
                                    copiedPaths[oldDestPath] = destPath;
                                }
                                while (File.Exists(destPath) || Directory.Exists(destPath));
                                break;
                            default:
                                throw new NotSupportedException(String.Format("Resolution type \"{0}\" is not supported.",
                                                                               conflict.Resolution));
                        }
                    }

                    string parentDirPath = Path.GetDirectoryName(destPath);
                    foreach (KeyValuePair<ZALVATRO.Import.ResourcePath, ZipArchiveEntry> kv in _entries.Where(kvEntry => kvEntry.Key.IsSubdirectoryOf(sourcePath)))
                    {
                        ZALVATRO.Import.ResourcePath entryPath = kv.Key;
                        using (Stream entryStream = kv.Value.Open())
                        {
                            // Each entry under the source path is written beneath the
                            // destination's parent directory. FileMode.Create overwrites any
                            // existing file.
                            string fullPath = Path.Combine(parentDirPath, entryPath.NormalizedPath);
                            Directory.CreateDirectory(Path.GetDirectoryName(fullPath));
                            using (FileStream fileStream = new FileStream(fullPath, FileMode.Create))
                                entryStream.CopyTo(fileStream);
                        }
                    }

                    // Each output path advances progress by an equal share, e.g. 40 over 8 paths
                    // is 5 per path. An empty _outputPaths skips the loop, so no division happens.
                    progress += (double)taskProgressSize / _outputPaths.Count;
                    Progress = (int)Math.Round(progress);
                }

                // fix any paths in the model
                if (copiedPaths.Any())
                {
                    DeploymentData deploymentData = DeploymentData;

                    new PathIterator().IteratePathsDeploymentData(deploymentData, (DynamicUrl resourceLocation, IPlayerContext context, ref string specifiedPath, string actualPath, object container, ILevel source, bool processDirectories) =>
                    {
                        var resolvedResourceLocation = DynamicUrlUtil.GetResolved(resourceLocation, context);
                        if (DynamicUrlUtil.IsFile(resolvedResourceLocation, context))  // skip non-file paths
                        {
                            string currentPath = resolvedResourceLocation.Path;

                            string replacementDir;
                            if (copiedPaths.TryGetValue(currentPath, out replacementDir))
                            {
                                if (Directory.Exists(currentPath))  // paths for directories end in '\'
                                {
                                    // The copy is made only if the renamed target does not already
                                    // exist, so a second reference to the same path does not copy
                                    // it again.
                                    if (!Directory.Exists(replacementDir))
                                    {
                                        Directory.CreateDirectory(replacementDir);

                                        IO.CopyDirectoryContents(
                                            currentPath,
                                            replacementDir,
                                            true,
                                            (fileInfo, destination) => true
                                        );
                                    }
                                }
                                else if (!File.Exists(replacementDir))
                                {
                                    File.Copy(currentPath, replacementDir, true);
                                }

                                specifiedPath = replacementDir;
                            }
                        }
                    });

                }

                Progress = initialProgress + taskProgressSize;
            }
        }

        /// <summary>
        /// Points the scheduled occurrences of <paramref name="originalItem"/> at <paramref name="newItem"/>.
        /// </summary>
        /// <param name="originalItem">Item before copying.</param>
        /// <param name="newItem">Item to be (eventually) added to destination.</param>
        /// <param name="importedDeploymentData">Loaded DeploymentData (from scheduling file) intended for source database .</param>
        private void UpdateScheduledReferences(Content originalItem, Content newItem, DeploymentData importedDeploymentData)
        {
            // Schedules in the imported data that point at the original are repointed to the
            // copy's id.
            var schedules = importedDeploymentData.FindScheduledOccurrences(originalItem);
            foreach (var schedule in schedules)
            {
                schedule.ContentUniqueId = newItem.UniqueId;
            }
        }

        /// <summary>
        /// Adds the non-overwrite content in the export to the service. Overwritten content will be edited in place.
        /// </summary>
        /// <param name="dataHelper">The helper used to do the adding.</param>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        /// <returns>The list of top-level content added to the service.</returns>
        private List<Content> AddContents(IDataProviderService dataHelper, int taskProgressSize)
        {
            lock (_lock)
            {
                int initialProgress = Progress;
                double progress = initialProgress;

                DeploymentData deploymentData = DeploymentData;
                Content[] contentData = deploymentData.AvailableContent;
                List<Content> result = new List<Content>();

                Content addedItem;
                // Items that are sub-content in the target are skipped entirely, without progress.
                // The final assignment covers the difference.
                System.Collections.Generic.IList<Guid> subContents = dataHelper.FindSubContents();
                foreach (Content c in contentData)
                {
                    addedItem = null;

                    if (!subContents.Contains(c.UniqueId))
                    {
                        Conflict conflict;

                        if (_contentConflicts.TryGetValue(c.UniqueId, out conflict))
                        {
                            switch (conflict.Resolution)
                            {
                                case ResolutionType.Copy:
                                    addedItem = CopyAndAddContent(dataHelper, deploymentData, c);
                                    // CopyAndAddContent returns what AddContent returns. Schedules
                                    // are repointed only when that is non-null.
                                    if (addedItem == null) break;

                                    UpdateScheduledReferences(c, addedItem, deploymentData);
                                    break;
                                case ResolutionType.Ignore:
                                    // set the content to approved if workflow is enabled to prevent it from disappearing
                                    SetContentApprovedIfWorkflowEnabled(dataHelper, c.UniqueId);
                                    break;
                                case ResolutionType.Replace:
                                    // Marks the item as new before UpdateContent. Replaced content
                                    // is not added to the result.
                                    c.IsNew = true;
                                    SetContentApprovedIfWorkflowEnabled(dataHelper, c);
                                    dataHelper.UpdateContent(deploymentData, c);
                                    break;
                                default:
                                    throw new NotSupportedException("Resolution type \"" + conflict.Resolution +
                                                                    "\" is not supported.");
                            }
                        }
                        else
                        {
                            addedItem = AddContentToTargetProvider(dataHelper, c);
                            // Sub-content of a newly added item is added as well, but only if the
                            // import lists it as sub-content and can find it.
                            System.Collections.Generic.IList<Guid> subContentIdsInImport = deploymentData.FindSubContents();
                            foreach (KeyValuePair<string, Guid> guid in c.Contents)
                            {
                                Guid importedSubContentId = guid.Value;
                                if (subContentIdsInImport.Contains(importedSubContentId))
                                {
                                    Content subContent = deploymentData.FindContent(importedSubContentId);
                                    if (subContent != null)
                                    {
                                        AddContentToTargetProvider(dataHelper, subContent);
                                    }
                                }
                            }
                        }

                        if (addedItem != null) result.Add(addedItem);

                        progress += (double)taskProgressSize / contentData.Length;
                        Progress = (int)Math.Round(progress);
                    }
                }

                // References are updated after all items are added, so links between new items
                // resolve.
                foreach (Content c in result)
                    c.UpdateReferences(dataHelper);

                Progress = initialProgress + taskProgressSize;
                return result;
            }
        }

        /// <summary>
        /// Adds the non-overwrite templates in the export to the service. Overwritten content will be edited in place.
        /// </summary>
        /// <param name="dataHelper">The helper used to do the adding.</param>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        /// <returns>The list of top-level templates added to the service.</returns>
        private List<FormatTemplate> AddTemplates(IDataProviderService dataHelper, int taskProgressSize)
        {
            var result = new List<FormatTemplate>();

            lock (_lock)
            {
                DeploymentData deploymentData = DeploymentData;
                FormatTemplate[] templates = deploymentData.AvailableTemplates;

                int initialProgress = Progress;

                if (templates.Length != 0)
                {
                    double progress = Progress;
                    double taskIncrement = (double)taskProgressSize / templates.Length;

                    foreach (FormatTemplate template in templates)
                    {
                        Conflict conflict;

                        if (_templateConflicts.TryGetValue(template.UniqueId, out conflict))
                        {
                            switch (conflict.Resolution)
                            {
                                case ResolutionType.Ignore:
                                    break;   // ignore since nothing to do
                                case ResolutionType.Copy:
                                    FormatTemplate copiedTemplate = dataHelper.CopyTemplate(template, null);
                                    // The copy's ACL is set with null before it is added.
                                    dataHelper.SetAclForEntity(copiedTemplate, null);
                                    copiedTemplate.UpdateReferences(dataHelper);
                                    dataHelper.AddTemplate(copiedTemplate);
                                    result.Add(copiedTemplate);
                                    UpdateScheduledReferences(template, copiedTemplate, deploymentData);
                                    break;
                                case ResolutionType.Replace:
                                    template.IsNew = true;
                                    template.UpdateReferences(dataHelper);
                                    ReplaceTemplate(dataHelper, template);
                                    result.Add(template);
                                    break;
                                default:
                                    throw new NotSupportedException("Resolution type \"" + conflict.Resolution +
                                                                    "\" is not supported.");
                            }
                        }
                        else
                        {
                            template.UpdateReferences(dataHelper);
                            dataHelper.AddTemplate(template);
                            result.Add(template);
                        }

                        progress += taskIncrement;
                        Progress = (int)Math.Round(progress);
                    }
                }

                Progress = initialProgress + taskProgressSize;
            }

            return result;
        }

        private void ReplaceTemplate(IDataProviderHelper newHelper, FormatTemplate updatedTemplate)
        {
            // An original with a parent is updated in place with Assign, so the existing object
            // stays where it is. A missing or parentless original goes through UpdateTemplate.
            FormatTemplate original = newHelper.FindTemplate(updatedTemplate.UniqueId);
            if (original?.Parent != null)
            {
                original.Assign(updatedTemplate);
            }
            else
            {
                newHelper.UpdateTemplate(updatedTemplate);
            }
        }

        /// <summary>
        /// Adds the non-overwrite apps in the export to the service. Overwritten content will be edited in place.
        /// </summary>
        /// <param name="dataHelper">The helper used to do the adding.</param>
        /// <param name="taskProgressSize">The amount by which progress should be incremented by the end of the method
        /// assuming initial progress is 0 and no cancellation occurs.</param>
        /// <returns>The list of top-level content added to the service.</returns>
        private List<SignApp> AddApps(IDataProviderService dataHelper, int taskProgressSize)
        {
            var result = new List<SignApp>();

            lock (_lock)
            {
                DeploymentData deploymentData = DeploymentData;
                SignApp[] apps = deploymentData.AvailableApps;

                int initialProgress = Progress;
                if (apps.Any())
                {
                    double progress = initialProgress;
                    double taskIncrement = (double)taskProgressSize / apps.Length;
                    // Resolves app URLs against the imported machine, using the target service for
                    // data.
                    IPlayerContext context = new BasicContext(deploymentData.FindMachine(), dataHelper);
                    foreach (SignApp app in apps)
                    {
                        // VerifyApp may throw while fetching a manifest. Because CanCancel is
                        // already false and files are copied, that exception ends the import
                        // partway.
                        VerifyApp(app, context);

                        Conflict conflict;
                        if (_appConflicts.TryGetValue(app.UniqueId, out conflict))
                        {
                            bool workflowEnabled = dataHelper.Settings.WorkflowEnabled;

                            switch (conflict.Resolution)
                            {
                                case ResolutionType.Copy:
                                    SignApp copiedApp = (SignApp)dataHelper.CopyContent(app);
                                    dataHelper.SetAclForEntity(copiedApp, null);
                                    dataHelper.AddApp(copiedApp);
                                    result.Add(copiedApp);
                                    UpdateScheduledReferences(app, copiedApp, deploymentData);
                                    break;
                                case ResolutionType.Ignore:
                                    // set the content to approved if workflow is enabled to prevent it from
                                    // disappearing
                                    SetAppApprovedIfWorkflowEnabled(dataHelper, app.UniqueId);
                                    break;
                                case ResolutionType.Replace:
                                    app.IsNew = true;
                                    // Replaced apps follow the same workflow marking as newly
                                    // added ones.
                                    if (workflowEnabled)
                                    {
                                        WorkflowUtils.SetAsApprovedIndependentItem(app.Configuration);
                                    }
                                    else
                                    {
                                        WorkflowUtils.SetAsNewIndependentItem(app.Configuration);
                                    }
                                    ReplaceApp(dataHelper, app);
                                    result.Add(app);
                                    break;
                                default:
                                    throw new NotSupportedException("Resolution type \"" + conflict.Resolution +
                                                                    "\" is not supported.");
                            }
                        }
                        else
                        {
                            AddAppToTargetProvider(dataHelper, app);
                            result.Add(app);
                        }

                        progress += taskIncrement;
                        Progress = (int)Math.Round(progress);
                    }
                }

                Progress = initialProgress + taskProgressSize;
            }

            return result;
        }

        private void VerifyApp(SignApp app, IPlayerContext context)
        {

            if (app.Manifest == null)
            {
                try
                {
                    using (ZalvaTro.Download.Cache.CachedDocument document = _cachedDocumentRequester
                        .RequestCachedDocument(app.DynamicUrl, context, StrategyInfo.App).RetrieveOnceSync())
                    {
                        // Fetched synchronously. The manifest is cloned so the app does not hold
                        // the cached instance. A strategy that is not an AppStrategy fails here
                        // and is logged and rethrown.
                        app.Manifest = (document.Strategy as AppStrategy).AppManifest.Clone() as SignAppManifest;
                    }
                }
                catch (Exception exception)
                {
                    Logging.Logger.Error("SignImport: Error retrieving app manifest", exception);
                    throw;
                }
            }

            // A missing recurrence defaults to all-day, daily, with no end.
            if (app.SuggestedRecurrence == null)
            {
                app.SuggestedRecurrence = new Recurrence
                {
                    IsAllDay = true,
                    Pattern = new DailyRecurrencePattern(),
                    Range = new EternalRange()
                };
            }
        }


        private void ReplaceApp(IDataProviderHelper newHelper, SignApp updatedApp)
        {
            // Same rule as ReplaceTemplate: an original with a parent is assigned in place,
            // otherwise UpdateApp is used.
            SignApp original = newHelper.FindApp(updatedApp.UniqueId);
            if (original?.Parent != null)
            {
                original.Assign(updatedApp);
            }
            else
            {
                newHelper.UpdateApp(updatedApp);
            }
        }

        /// <summary>
        /// Starts the import process.
        /// </summary>
        /// <returns>
        /// Null if the user cancelled the import, otherwise the tuple containing the newly created machine, the
        /// content that was added to the service, the templates added to the service and the apps added to the service.
        /// </returns>
        public System.Tuple<Machine, System.Collections.Generic.IEnumerable<Content>, System.Collections.Generic.IEnumerable<FormatTemplate>, System.Collections.Generic.IEnumerable<SignApp>> Import()
        {
            Progress = 0;
            CanCancel = true;

            DeploymentData dplnData = DeploymentData;
            // App packages are rejected first. Reading DeploymentData above also sets _parentDir,
            // which ComputeEntries needs.
            if (HasAppManifest())
            {
                Logging.Logger.Warn("Attempted to import an app file \"" + _filePath + "\" as a sign.");
                throw new Exception("Invalid sign file.");
            }

            if (dplnData == null)
            {
                Logging.Logger.Warn("Attempted to import a file \"" + _filePath + "\" without a Deployment.xml or NewDeployment.xml entry.");
                throw new Exception("Invalid sign file.");
            }

            if (dplnData.Company?.Machines == null || dplnData.Company.Machines.FirstOrDefault() == null)
            {
                throw new Exception("Invalid sign file.");
            }

            if (IsCancellationPending())
                return null;

            // Order matters: output paths need _entries, and CopyFiles needs _outputPaths and
            // _pathConflicts.
            Progress = 5;
            ComputeEntries();

            if (IsCancellationPending())
                return null;

            ComputeOutputPaths();

            if (IsCancellationPending())
                return null;

            ResolutionType[] allResolutions = { ResolutionType.Ignore, ResolutionType.Replace, ResolutionType.Copy };
            ComputeContentConflicts(DataHelper, allResolutions, 10);

            if (IsCancellationPending())
                return null;
            ComputeTemplateConflicts(DataHelper, allResolutions, 5);

            if (IsCancellationPending())
                return null;
            // Apps are offered Ignore and Replace only.
            ResolutionType[] appAllResolutions = { ResolutionType.Ignore, ResolutionType.Replace };
            ComputeAppConflicts(DataHelper, appAllResolutions, 5);

            if (IsCancellationPending())
                return null;

            // fire the conflicts detected event
            if (_pathConflicts.Any() || _contentConflicts.Any() || _templateConflicts.Any() || _appConflicts.Any() || _errors.Any())
            {
                var e = new ConflictsDetectedEventArgs(
                    _pathConflicts.Values.Concat(_contentConflicts.Values)
                        .Concat(_templateConflicts.Values)
                        .Concat(_appConflicts.Values), _errors);
                OnConflictsDetected(e);
                if (ProcessCancelEventArgs(e))
                    return null;
            }

            return PerformImport();
        }

        #endregion


        /// <summary>
        /// Copies the content and its sub-content and adds the copies to the target provider.
        /// </summary>
        private Content CopyAndAddContent(IDataProviderHelper targetDataHelper, IDataLookupHelper sourceDataHelper, Content content)
        {
            // Maps each sub-content id to its copy's id. Sub-content is copied first so the ids
            // are known when the parent's Contents are rewritten.
            var oldToNew = new Dictionary<Guid, Guid>();

            foreach (Guid contentId in content.Contents.Values)
            {
                Content subContent = sourceDataHelper.FindContent(contentId);
                if (subContent != null)
                {
                    Content copiedSubContent = CopyAndAddContent(targetDataHelper, sourceDataHelper, subContent);
                    oldToNew[contentId] = copiedSubContent.UniqueId;
                }
            }

            Content copiedContent = BaseLevel.CopyLevel<Content>(content);
            foreach (KeyValuePair<string, Guid> kvEntry in content.Contents)
            {
                // A key equal to its id's string form is re-keyed with the new id, while other
                // keys keep their name and get the new id.
                if (kvEntry.Value.ToString() == kvEntry.Key) // empty entry
                {
                    copiedContent.Contents.Remove(kvEntry.Key);

                    Guid newContentId = oldToNew[new Guid(kvEntry.Key)];
                    copiedContent.Contents[newContentId.ToString()] = newContentId;
                }
                else
                {
                    copiedContent.Contents[kvEntry.Key] = oldToNew[kvEntry.Value];
                }
            }

            return AddContentToTargetProvider(targetDataHelper, copiedContent);
        }

        private SignApp AddAppToTargetProvider(IDataProviderHelper targetDataProvider, SignApp app)
        {
            // Approved when workflow is on, otherwise marked new.
            if (targetDataProvider.Settings.WorkflowEnabled)
            {
                WorkflowUtils.SetAsApprovedIndependentItem(app.Configuration);
            }
            else
            {
                WorkflowUtils.SetAsNewIndependentItem(app.Configuration);
            }

            return targetDataProvider.AddApp(app);
        }

        private static void SetAppApprovedIfWorkflowEnabled(IDataProviderHelper targetDataProvider, Guid id)
        {
            // only do the expensive lookup if workflow is on
            if (targetDataProvider.Settings.WorkflowEnabled)
            {
                // A missing app is left unchanged.
                SignApp app = targetDataProvider.FindApp(id);
                if (app != null)
                    WorkflowUtils.SetAsApprovedIndependentItem(app.Configuration);
            }
        }

        private Content AddContentToTargetProvider(IDataProviderHelper targetDataProvider, Content content)
        {
            SetContentApprovedIfWorkflowEnabled(targetDataProvider, content);
            return targetDataProvider.AddContent(content);
        }

        private static void SetContentApprovedIfWorkflowEnabled(IDataProviderHelper targetDataProvider, Guid id)
        {
            // only do the expensive lookup if workflow is on
            if (targetDataProvider.Settings.WorkflowEnabled)
            {
                // The lookup is skipped when workflow is off. A missing item or a category is left
                // unchanged.
                Content content = targetDataProvider.FindContent(id);
                if (content != null && !(content is ContentCategory))
                    WorkflowUtils.SetAsApprovedIndependentItem(content);
            }
        }

        private static void SetContentApprovedIfWorkflowEnabled(IDataProviderHelper targetDataProvider, Content content)
        {
            // Categories are never approved. They, and all content when workflow is off, are
            // marked new.
            if (targetDataProvider.Settings.WorkflowEnabled && !(content is ContentCategory))
                WorkflowUtils.SetAsApprovedIndependentItem(content);
            else
                WorkflowUtils.SetAsNewIndependentItem(content);
        }
        #endregion
    }
}
