using System.Net;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.Cloud.Apps.Serialization;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.Util;
using CommunityToolkit.Mvvm.Input;
using ZalvaTro.Base;
using ZALVATRO.CloudClient.ContentLibrary;
using ZalvaTro.UtilWpf.ViewModels;
using static Logging;

namespace ContentManager.UI.ViewModels.Cloud.Apps
{
    /// <summary>
    /// Provides a view model for publishing a configurable cloud app.
    /// </summary>
    public class ConfigurableCloudAppViewModel : CloudAppViewModelBase, ICloudAppInfo
    {
        /// <summary>
        /// The maximum allowed length of the displayed description.
        /// </summary>
        public const int MaxLengthDescription = 200;
        /// <summary>
        /// The maximum allowed length of the Author Notes.
        /// </summary>
        public const int MaxLengthAuthorNotes = 1000;

        /// <summary>
        /// Starts true so that no breaking-change prompt can fire while the constructor and Read
        /// set values; Init clears it so the first breaking change after initialization prompts
        /// exactly once.
        /// </summary>
        private bool _promptedBreakingChange = true;

        private string _authorNotes;
        private bool _canPublish;
        private string _description;
        private bool _isClosing;
        private bool _isInitialized;
        private bool _isLoadingFolder;
        private bool? _isMinorUpdate;
        private bool _isPublishToFile;
        private string _name;

        private string _conditionText;
        private bool _hasConditionError;

        private ItemViewModelBase _selectedFolder;
        private string _selectedFolderName;
        private string _thumbnailUrl;

        private Guid _appId;
        private string _version;
        private string _versionComments;
        private IEnumerable<HistoryItemViewModel> _versionHistory;

        private CloudAppComparer Comparer { get; } = new CloudAppComparer();

        /// <summary>
        /// Initializes a new instance of <see cref="ConfigurableCloudAppViewModel"/>.
        /// </summary>
        /// <param name="settings">
        /// The settings for initialization.
        /// </param>
        public ConfigurableCloudAppViewModel(CloudAppSettings settings)
            :base(settings)
        {
            // Undo recording stays suspended from construction until Init, so the property sets
            // made by Read are not recorded as undoable edits.
            Settings.UndoManager.Suspend();

            // parameters
            //
            ParametersViewModel = new ParameterListViewModel(Settings);
            ParametersViewModel.Updated += ParametersViewModel_Updated;
            ParametersViewModel.Error += ParametersViewModel_Error;

            // init thumbnail here since it is views in the UI before the Init method being called
            ThumbnailViewModel = new ThumbnailViewModel(() => ThumbnailUrl, s => ThumbnailUrl = s);

            // init folder browse dialog view model here since it is used in the UI before the Init method being called
            FolderViewModel = new ItemBrowseDialogViewModel(true, Settings.AccessSettings);
            FolderViewModel.ControlViewModel.Error += FolderViewModel_Error;

            // commands
            //
            ShowVersionHistoryCommand = new RelayCommand(ShowVersionHistory, CanShowVersionHistory);
            OpenOptionsCommand = new RelayCommand(OpenOptions);
            SelectFolderCommand = new RelayCommand(SelectFolder);
            SaveCommand = new RelayCommand(Save);
            LaunchPublishCommand = new RelayCommand(LaunchPublish, CanLaunchPublish);
            PublishCommand = new RelayCommand(Publish);
            CancelCommand = new RelayCommand(Cancel);
        }

        /// <summary>
        /// Gets the title of the dialog box.
        /// </summary>
        public string Title
        {
            get => Name + " Properties";
        }

        /// <summary>
        /// Gets or sets the flag indicating whether the app is a minor update.
        /// </summary>
        public bool? IsMinorUpdate
        {
            get => _isMinorUpdate;
            private set
            {
                if (!Set(ref _isMinorUpdate, value))
                    return;

                // The version is recomputed whenever the minor/breaking state changes; during an
                // undo SetVersion returns early and the restored Version is kept.
                SetVersion(value);
                OnPropertyChanged(nameof(IsBreakingChange));

                // prompt if the breaking change flag
                // was set and not set previously
                if (IsBreakingChange && !_promptedBreakingChange)
                {
                    OnShowBreakingChangeDialogRequested(EventArgs.Empty);
                    _promptedBreakingChange = true;
                }
            }
        }

        /// <summary>
        /// Gets whether publishing as a breaking change.
        /// </summary>
        public bool IsBreakingChange
        {
            // Breaking only when the comparer reported a non-minor change and there is a previous
            // version; a first publish with no previous version is never breaking.
            get => IsMinorUpdate is false && !string.IsNullOrWhiteSpace(PreviousVersion);
        }

        /// <summary>
        /// Gets or sets the comments for the current version.
        /// </summary>
        [UndoIgnoreProperty]
        public string VersionComments
        {
            get => _versionComments;
            set => Set(ref _versionComments, value.AsNullIfWhiteSpace());
        }

        /// <summary>
        /// Gets the history of the app.
        /// </summary>
        public IEnumerable<HistoryItemViewModel> VersionHistory
        {
            get
            {
                if (_versionHistory == null)
                {
                    // The history is built once on first access and cached; with no GetHistory
                    // delegate, or a null result, it becomes an empty sequence and no folders are
                    // looked up.
                    _versionHistory = Settings.GetHistory?.Invoke(Id)?.Select(i => new HistoryItemViewModel(i))?.ToList() ?? Enumerable.Empty<HistoryItemViewModel>();

                    // Not awaited: the getter returns at once and each item's Location is filled
                    // in later as its folder lookup completes.
                    LoadVersionHistoryFolders();
                }

                return _versionHistory;
            }
        }

        /// <summary>
        /// Gets the thumbnail view model.
        /// </summary>
        public ThumbnailViewModel ThumbnailViewModel { get; }

        /// <summary>
        /// Gets or sets the folder selected for upload.
        /// </summary>
        [UndoIgnoreProperty]
        public ItemViewModelBase SelectedFolder
        {
            get => _selectedFolder;
            set
            {
                if (Set(ref _selectedFolder, value))
                {
                    SelectedFolderName = value?.FullName;
                    SetCanPublish();
                }
            }
        }

        /// <summary>
        /// Gets or sets whether output destination is file.
        /// </summary>
        [UndoIgnoreProperty]
        public bool IsPublishToFile
        {
            get => _isPublishToFile;
            set
            {
                if (Set(ref _isPublishToFile, value))
                {
                    SetCanPublish();
                }
            }
        }

        /// <summary>
        /// Gets the full folder name.
        /// </summary>
        [UndoIgnoreProperty]
        public string SelectedFolderName
        {
            get => _selectedFolderName;
            private set => Set(ref _selectedFolderName, value);
        }

        /// <summary>
        /// Gets or sets whether loading folder.
        /// </summary>
        [UndoIgnoreProperty]
        public bool IsLoadingFolder
        {
            get => _isLoadingFolder;
            private set => Set(ref _isLoadingFolder, value);
        }

        /// <summary>
        /// Gets the App version prior to the latest update.
        /// </summary>
        public string PreviousVersion { get; private set; }

        /// <summary>
        /// Gets the last publish target of the app.
        /// </summary>
        private string PreviousPublishTarget { get; set; }

        /// <summary>
        /// Gets the view model for parameters.
        /// </summary>
        public ParameterListViewModel ParametersViewModel { get; }

        /// <summary>
        /// Gets the folder browse view model.
        /// </summary>
        private ItemBrowseDialogViewModel FolderViewModel { get; }

        #region Commands

        /// <summary>
        /// Gets the command to show history dialog.
        /// </summary>
        public IRelayCommand ShowVersionHistoryCommand { get; }

        /// <summary>
        /// Gets the command to open options.
        /// </summary>
        public IRelayCommand OpenOptionsCommand { get; }

        /// <summary>
        /// Gets the command to select folder.
        /// </summary>
        public IRelayCommand SelectFolderCommand { get; }

        /// <summary>
        /// Gets the command to save
        /// </summary>
        public IRelayCommand SaveCommand { get; }

        /// <summary>
        /// Gets the command to prepare the publish of pre-requisit data.
        /// </summary>
        public IRelayCommand LaunchPublishCommand { get; }

        /// <summary>
        /// Gets the command to publish.
        /// </summary>
        public IRelayCommand PublishCommand { get; }

        /// <summary>
        /// Gets the command to cancel.
        /// </summary>
        public IRelayCommand CancelCommand { get; }

        #endregion

        /// <summary>
        /// Gets the path to export app.
        /// </summary>
        public string ExportFilePath { get; private set; }

        /// <summary>
        /// Gets whether publishing.
        /// </summary>
        public bool IsPublishing { get; private set; }

        private CloudAppJson CurrentState => new CloudAppJson(this);

        /// <summary>
        /// Gets the JSON that defines the app.
        /// </summary>
        public string Json => JsonBuilder.ToJson(CurrentState);

        /// <summary>
        /// Gets the JSON schema for the app.
        /// </summary>
        public string JsonSchema => JsonSchemaBuilder.ToJson(this, ParametersViewModel.Groups);

        /// <summary>
        /// Gets or sets whether it is ok to publish.
        /// </summary>
        [UndoIgnoreProperty]
        public bool CanPublish
        {
            get => _canPublish;
            private set => Set(ref _canPublish, value);
        }

        /// <summary>
        /// Gets the internal id of the app. This is not the App ID but the database ID of the app itself.
        /// </summary>
        public Guid Id { get; private set; }

        /// <summary>
        /// Gets the ID of the owner of the app.
        /// </summary>
        public Guid UserId { get; private set; }

        /// <summary>
        /// Gets or sets the name of the app.
        /// </summary>
        public string Name
        {
            get => _name;
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    if(Set(ref _name, value.AsNullIfWhiteSpace()))
                    {
                        Updated();
                        OnPropertyChanged(nameof(Title));
                        LaunchPublishCommand.NotifyCanExecuteChanged();
                    }
                }, "Set App Name");
            }
        }

        /// <summary>
        /// Gets or sets the description of the app.
        /// </summary>
        public string Description
        {
            get => _description;
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    if(Set(ref _description, value.AsNullIfWhiteSpace()))
                    {
                        Updated();
                    }
                }, "Set App Description");
            }
        }

        /// <summary>
        /// Gets or sets the Author Notes.
        /// </summary>
        /// <remarks>
        /// This is the documentation for this app.
        /// </remarks>
        public string AuthorNotes
        {
            get => _authorNotes;
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    if(Set(ref _authorNotes, value.AsNullIfWhiteSpace()))
                    {
                        Updated();
                    }
                }, "Set App Notes");
            }
        }

        /// <summary>
        /// Gets or sets the text of the condition function.
        /// </summary>
        public string ConditionText
        {
            get => _conditionText;
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    if (Set(ref _conditionText, value.AsNullIfWhiteSpace()))
                    {
                        Updated();

                        // The new raw value is checked, not the stored one, which is null for
                        // whitespace.
                        HasConditionError = !AppUtil.CheckConditionText(value);
                        LaunchPublishCommand.NotifyCanExecuteChanged();
                    }
                }, "Set Condition Text");
            }
        }

        /// <summary>
        /// Gets whether the condition text has an error.
        /// </summary>
        public bool HasConditionError
        {
            get => _hasConditionError;
            private set => Set(ref _hasConditionError, value);
        }

        /// <summary>
        /// Gets the ID of the app that also determines whether the app is an update to an
        /// existing, different or new publication on Cloud Library.
        /// </summary>
        public Guid AppId
        {
            get => _appId;
            private set => Set(ref _appId, value);
        }

        /// <summary>
        /// Gets the version of the app.
        /// </summary>
        public string Version
        {
            get => _version;
            private set => Set(ref _version, value.AsNullIfWhiteSpace());
        }

        /// <summary>
        /// Gets or sets the thumbnail URL for the app.
        /// </summary>
        public string ThumbnailUrl
        {
            get => _thumbnailUrl;
            set
            {
                ExecuteUndoTransaction(() =>
                {
                    if (Set(ref _thumbnailUrl, value.AsNullIfWhiteSpace()))
                    {
                        // The thumbnail view model reads ThumbnailUrl through its getter delegate,
                        // so it must be refreshed after the field is set.
                        ThumbnailViewModel.Update();
                        Updated();
                    }
                }, "Set App Thumbnail");
            }
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public override void Init()
        {
            _isClosing = false;
            _promptedBreakingChange = false;
            ExportFilePath = null;
            IsPublishing = false;

            SetCanPublish();
            ParametersViewModel.Init();

            // Undo recording is resumed only here, after the initial state is in place.
            Settings.UndoManager.Resume();

            // Until this flag is set, Updated ignores changes, so values loaded by Read do not
            // trigger version comparison through the property setters.
            _isInitialized = true;

            base.Init();
        }

        /// <summary>
        /// Occurs when requesting the dialog box to close.
        /// </summary>
        /// <remarks>The argument indicates dialog result.</remarks>
        public event EventHandler<FieldEventArgs<bool>> CloseRequested;

        /// <summary>
        /// Called when requesting to close.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnCloseRequested(FieldEventArgs<bool> e)
        {
            // Set before raising the event so that a Publish invoked while the dialog is closing
            // becomes a no-op.
            _isClosing = true;
            CloseRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Called when history dialog is requested to be shown.
        /// </summary>
        public event EventHandler ShowVersionHistoryDialogRequested;

        /// <summary>
        /// Called when showing version history dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnShowVersionHistoryDialogRequested(EventArgs e)
        {
            ShowVersionHistoryDialogRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Called when breaking change dialog is requested to be shown.
        /// </summary>
        public event EventHandler ShowBreakingChangeDialogRequested;

        /// <summary>
        /// Called when showing breaking change dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnShowBreakingChangeDialogRequested(EventArgs e)
        {
            ShowBreakingChangeDialogRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Called when options dialog is requested to be shown.
        /// </summary>
        public event EventHandler<PublishOptionsEventArgs> ShowOptionsDialogRequested;

        /// <summary>
        /// Called when showing options dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnShowOptionsDialogRequested(PublishOptionsEventArgs e)
        {
            ShowOptionsDialogRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Called when requesting to show the folder dialog.
        /// </summary>
        public event EventHandler<ItemBrowseDialogEventArgs> ShowFolderDialogRequested;

        /// <summary>
        /// Called when requesting to show the folder dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnShowFolderDialogRequested(ItemBrowseDialogEventArgs e)
        {
            ShowFolderDialogRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Called when requesting to show the publish dialog.
        /// </summary>
        public event EventHandler<PublishConfigurableCloudAppEventArgs> ShowPublishDialogRequested;

        /// <summary>
        /// Called when requesting to show the publish dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnShowPublishDialogRequested(PublishConfigurableCloudAppEventArgs e)
        {
            ShowPublishDialogRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Called when requesting to close the publish dialog.
        /// </summary>
        public event EventHandler ClosePublishDialogRequested;

        /// <summary>
        /// Called when requesting to close the publish dialog.
        /// </summary>
        protected virtual void OnClosePublishDialogRequested()
        {
            ClosePublishDialogRequested?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Called when requesting to show the save file dialog.
        /// </summary>
        public event EventHandler<SaveConfigurableAppEventArgs> ShowSaveFileDialogRequested;

        /// <summary>
        /// Called when requesting to show the save file dialog.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnShowSaveFileDialogRequested(SaveConfigurableAppEventArgs e)
        {
            ShowSaveFileDialogRequested?.Invoke(this, e);
        }

        /// <summary>
        /// Occurs when an error message is to be displayed.
        /// </summary>
        public event EventHandler<FieldEventArgs<string>> Error;

        /// <summary>
        /// Raises the <see cref="Error"/> event.
        /// </summary>
        /// <param name="e">The event arguments.</param>
        protected virtual void OnError(FieldEventArgs<string> e)
        {
            Error?.Invoke(this, e);
        }

        #region Event Handlers

        private void ParametersViewModel_Error(object sender, FieldEventArgs<string> e)
        {
            OnError(e);
        }

        private void FolderViewModel_Error(object sender, FieldEventArgs<string> e)
        {
            OnError(e);
        }


        private void ParametersViewModel_Updated(object sender, PropertyUpdateEventArgs e)
        {
            Updated();
        }

        #endregion

        private void Updated()
        {
            // Skipped during undo so that restored values do not recompute IsMinorUpdate and
            // overwrite the undone version state.
            if (IsPerformingUndo || !_isInitialized)
                return;

            // Null means no difference from the previous publish state, true a minor change, false
            // a breaking change.
            IsMinorUpdate = Comparer.Compare(CurrentState);

            LaunchPublishCommand.NotifyCanExecuteChanged();
        }

        private void SetVersion(bool? minorValue)
        {
            if (IsPerformingUndo)
                return;

            if (minorValue is null)
            {
                // No change
                Version = PreviousVersion;
            }
            else
            {
                if (System.Version.TryParse(PreviousVersion, out System.Version version))
                {
                    // Example: previous "2.3" gives "2.4" for a minor update and "3.0" for a
                    // breaking change; a previous version with a build part, "2.3.5", still gives
                    // "2.4" or "3.0".
                    Version = minorValue.Value ? $"{version.Major}.{version.Minor + 1}" : $"{version.Major + 1}.0";
                }
                else
                {
                    // An empty or unparsable previous version falls back to "1.0" whether minor or
                    // breaking.
                    Version = "1.0";
                }
            }
        }

        #region Command Handlers

        private bool CanShowVersionHistory()
        {
            return !string.IsNullOrWhiteSpace(PreviousVersion) && Settings.GetHistory != null;
        }

        private void ShowVersionHistory()
        {
            OnShowVersionHistoryDialogRequested(EventArgs.Empty);
        }


        /// <summary>
        /// Loads the publish form.
        /// </summary>
        /// <returns></returns>
        public async Task LoadPublishAsync()
        {
            // The flag is refreshed first because IsBreakingChange may have changed since Init.
            SetCanPublish();
            IsLoadingFolder = false;

            // aleady loaded
            //
            if (SelectedFolder != null)
            {
                return;
            }

            // The previous publish location could
            // be the ID of the cloud folder or the
            // full path for an export file.
            //
            var cloudId = Guid.Empty;

            // When the target parses as a Guid, cloudId receives it; an empty target leaves
            // cloudId as Guid.Empty and publishing defaults to the cloud.
            if (!string.IsNullOrWhiteSpace(PreviousPublishTarget) && !Guid.TryParse(PreviousPublishTarget, out cloudId))
            {
                // publish target is not a Guid. Must be the export path
                ExportFilePath = PreviousPublishTarget;
                IsPublishToFile = true;
            }

            var path = (string)null;

            if (cloudId != Guid.Empty)
            {
                // publish target is a Guid. Must be the Cloud folder ID.
                path = cloudId.ToString();
            }
            else if (Settings.ConnectionProperties?.Protocol == Protocol.SecureFileSystem && !string.IsNullOrWhiteSpace(Settings.ConnectionProperties.Path))
            {
                // try path selected by the ACM instance
                path = Settings.ConnectionProperties.Path;
            }

            if (!string.IsNullOrWhiteSpace(path))
            {
                // try to set the cloud folder
                //
                IsLoadingFolder = true;

                try
                {
                    var item = await FolderViewModel.ControlViewModel.SelectItemAsync(new ItemMetadata()
                    {
                        ItemType = ItemType.Folder,
                        ItemId = path
                    }).ConfigureAwait(false);

                    SelectedFolder = item;
                }
                catch (Exception ex)
                {
                    //cannot set the cloud folder.
                    var message = "Error loading for upload.";

                    // A forbidden response gets its own message and is not logged; every other
                    // failure is logged as a warning with the generic message.
                    if (ex is BasicHttpResponseException httpEx
                        && httpEx.StatusCode == HttpStatusCode.Forbidden)
                    {
                        message = "The user has not been authorized to access Cloud Library.";
                    }
                    else
                    {
                        Logger.Warn(message, ex);
                    }

                    OnError(FieldEventArgs.Create(message));
                }
                finally
                {
                    IsLoadingFolder = false;
                }
            }
        }

        private void OpenOptions()
        {
            var eventArgs = new PublishOptionsEventArgs(new PublishOptionsViewModel()
            {
                AppId = AppId.ToString(),
                Version = Version,
            });

            OnShowOptionsDialogRequested(eventArgs);

            if (eventArgs.DialogResult == true)
            {
                ExecuteUndoTransaction(() =>
                {
                    // The options dialog returns the ID as text; a string that is not a Guid
                    // throws here.
                    AppId = new Guid(eventArgs.ViewModel.AppId);
                    Version = eventArgs.ViewModel.Version;
                }, "Update version");
            }
        }

        private void SelectFolder()
        {
            FolderViewModel.ControlViewModel.SelectedItem = SelectedFolder;

            var eventArgs = new ItemBrowseDialogEventArgs(FolderViewModel);

            OnShowFolderDialogRequested(eventArgs);

            if (eventArgs.DialogResult == true)
            {
                SelectedFolder = FolderViewModel.ControlViewModel.SelectedItem;
            }
        }


        private void SetCanPublish()
        {
            // Export to file is always allowed; cloud publishing needs a folder and is blocked for
            // a breaking change.
            CanPublish = IsPublishToFile || (SelectedFolder != null && !IsBreakingChange);
        }

        /// <summary>
        /// Launches the publish dialog.
        /// </summary>
        /// <remarks>
        /// The actual publish is initiated by the view.
        /// </remarks>
        private void Publish()
        {
            if (_isClosing)
                return;

            var isValid = true;

            if (IsPublishToFile)
            {
                var eventArgs = new SaveConfigurableAppEventArgs(Name) { SavedFilePath = ExportFilePath };

                OnShowSaveFileDialogRequested(eventArgs);

                if (eventArgs.DialogResult == true)
                {
                    ExportFilePath = eventArgs.SavedFilePath;
                }
                else
                {
                    isValid = false;
                }
            }

            if (isValid)
            {
                IsPublishing = true;
                OnClosePublishDialogRequested();
                // IsPublishing must be set before closing so that Write stores the new Version
                // rather than PreviousVersion.
                Close(true);
            }
        }

        /// <summary>
        /// Determines if ok to show the publish dialog.
        /// </summary>
        /// <returns></returns>
        private bool CanLaunchPublish()
        {
            return string.IsNullOrWhiteSpace(Name) == false && ParametersViewModel.IsValid && HasConditionError == false;
        }

        /// <summary>
        /// Launches the publish dialog.
        /// </summary>
        /// <remarks>
        /// The actual publish is initiated by the view.
        /// </remarks>
        private void LaunchPublish()
        {
            var isVersionSet = false;
            if (!IsMinorUpdate.HasValue)
            {
                isVersionSet = true;
                // With no detected change, a minor bump is applied so the publish dialog shows a
                // new version.
                ExecuteUndoTransaction(() => IsMinorUpdate = true, "Set Publish Version");
            }

            var eventArgs = new PublishConfigurableCloudAppEventArgs(this);

            OnShowPublishDialogRequested(eventArgs);

            if (isVersionSet)
            {
                // If the dialog was cancelled or dismissed, the temporary version bump is undone
                // as one step; Undo(1) relies on the bump being the last recorded transaction.
                if (!eventArgs.DialogResult.HasValue || !eventArgs.DialogResult.Value)
                {
                    Settings.UndoManager.Undo(1);
                }
            }
        }

        private void Save()
        {
            Close(true);
        }
        private void Cancel()
        {
            Close(false);
        }

        private void Close(bool accept)
        {
            OnCloseRequested(FieldEventArgs.Create(accept));
        }

        #endregion

        /// <summary>
        /// Reads the settings from the cloud app.
        /// </summary>
        /// <param name="cloudApp">The app to read.</param>
        /// <param name="userId">The ID of the user to be set as the owner.</param>
        public void Read(DataModel.CloudApp cloudApp, Guid userId)
        {
            Id = cloudApp.UniqueId;
            AppId = cloudApp.AppId;
            Name = cloudApp.Name;
            // Both start equal; Version diverges only once IsMinorUpdate changes.
            Version = PreviousVersion = cloudApp.Version;

            ShowVersionHistoryCommand.NotifyCanExecuteChanged();

            Description = cloudApp.Description;
            // Notes longer than MaxLengthAuthorNotes are truncated, e.g. 1500 characters keep the
            // first 1000.
            AuthorNotes = cloudApp.Notes?.Substring(0, Math.Min(cloudApp.Notes.Length, MaxLengthAuthorNotes));
            ThumbnailUrl = cloudApp.ThumbnailSource;
            UserId = userId;
            PreviousPublishTarget = cloudApp.PublishTarget;
            ConditionText = cloudApp.ConditionText;

            ParametersViewModel.Read(cloudApp);

            if (!string.IsNullOrWhiteSpace(cloudApp.PublishState))
            {
                try
                {
                    // If the stored state cannot be parsed, the comparer keeps its previous state
                    // and the comparison below still runs.
                    Comparer.PreviousState = JsonBuilder.FromJson(cloudApp.PublishState);
                }
                catch (Exception ex)
                {
                    Logger.Debug("Error reading previous publish state.", ex);
                }
                // Set directly because _isInitialized is still false here, so Updated would not do
                // it.
                IsMinorUpdate = Comparer.Compare(CurrentState);
            }
        }

        /// <summary>
        /// Writes the settings to the cloud app.
        /// </summary>
        /// <param name="cloudApp">The app to write to.</param>
        public void Write(DataModel.CloudApp cloudApp)
        {
            cloudApp.UniqueId = Id;
            cloudApp.AppId = AppId;
            cloudApp.Name = Name;
            // Only an actual publish persists the bumped version; a plain save keeps the last
            // published one.
            cloudApp.Version = IsPublishing ? Version : PreviousVersion;
            cloudApp.Description = Description;
            cloudApp.Notes = AuthorNotes;
            cloudApp.ThumbnailSource = ThumbnailUrl;
            cloudApp.PublishTarget = PreviousPublishTarget;
            cloudApp.ConditionText = ConditionText;

            ParametersViewModel.Write(cloudApp);
        }

        /// <summary>
        /// Writes to the app manifest.
        /// </summary>
        /// <param name="manifest">The manifest.</param>
        public void Write(SignAppManifest manifest)
        {
            manifest.Id = AppId;
            manifest.Name = Name;
            manifest.Version = Version;
            manifest.Description = Description;
            manifest.MetaParameters = ParametersViewModel.LegacyParameters;
            manifest.Condition = AppUtil.GetCondition(ConditionText);
        }

        private async Task LoadVersionHistoryFolders()
        {
            // Iterates the cached list; items without a cloud folder ID keep the location from the
            // audit event.
            foreach (var item in _versionHistory)
            {
                if (item.CloudFolderId is not null)
                {
                    try
                    {
                        var folderItem = await FolderViewModel.ControlViewModel.SelectItemAsync(new ItemMetadata()
                        {
                            ItemType = ItemType.Folder,
                            ItemId = item.CloudFolderId
                        }).ConfigureAwait(false);

                        // A null result means the folder no longer resolves; any exception is
                        // shown as a retrieval error instead of surfacing.
                        item.Location = folderItem?.FullName ?? "[Cloud folder not found]";
                    }
                    catch
                    {
                        item.Location = "[Error retrieving Cloud folder]";
                    }
                }
            }
        }
    }
}
