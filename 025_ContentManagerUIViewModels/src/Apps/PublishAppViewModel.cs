/*
 * Backs an editor for an app manifest (SignAppManifest). Read copies a manifest into bindable
 * properties and observable collections, and Write copies them back out. Every scalar setter and
 * every collection-changed handler marks the model dirty. The inputs that feed IsValid also raise
 * an IsValid change, so the view refreshes its validity display: name, version, documentation
 * path, icon files, condition text, and meta parameters with their activation links. File picking
 * goes through request messages sent on Messenger, and the model reads whatever a recipient wrote
 * into the message. Cleanup detaches the collection handlers that the constructor wires up.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.Util;
using ZalvaTro.Download.Parsers;
using ZalvaTro.Serialization;
using ZalvaTro.UtilWpf.ViewModels;
using ZalvaTro.UtilWpf.ViewModels.Dialogs;
using ZALVATRO.Import.Apps;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.IO;
using System.Linq;

namespace ContentManager.UI.ViewModels.Apps
{
    /// <summary>
    /// Dirty state has two levels: the model's own flag, and the IsDirty of each meta parameter
    /// view model in MetaParameters.
    /// </summary>
    public class PublishAppViewModel : MvvmViewModelBase
    {
        /// <summary>
        /// Translations starts as a fresh instance, so Write has a value to copy even when Read was
        /// never called.
        /// </summary>
        public PublishAppViewModel(IImageDimensionsProvider imageDimensionsProvider)
        {
            Translations = new Translations();
            ImageDimensionsProvider = imageDimensionsProvider;

            // Each command pairs an action with a can-execute check. All three checks return a
            // constant true, so the commands never become disabled.
            _getDocumentationPathCommand = new RelayCommand(GetDocumentationPath, GetCanGetDocumentationPath);
            _addIconFilesCommand = new RelayCommand(AddIconFiles, GetCanAddIconFiles);
            _addAdditionalFilesCommand = new RelayCommand(AddAdditionalFiles, GetCanAddAdditionalFiles);

            // Wiring these handlers here means every collection edit after construction marks the
            // model dirty. The four collections that feed validation (meta parameters, icon files,
            // documentation path and condition text) also refresh IsValid. Cleanup removes the
            // same set of handlers.
            _metaParameters.CollectionChanged += MetaParameters_CollectionChanged;
            _tags.CollectionChanged += Tags_CollectionChanged;
            _iconFiles.CollectionChanged += IconFiles_CollectionChanged;
            _enhancements.CollectionChanged += Enhancements_CollectionChanged;
            _bugFixes.CollectionChanged += BugFixes_CollectionChanged;
            _supportedAspectRatios.CollectionChanged += SupportedAspectRatios_CollectionChanged;
            _supportedHardware.CollectionChanged += SupportedHardware_CollectionChanged;
            _supportedPlatforms.CollectionChanged += SupportedPlatforms_CollectionChanged;
            _supportedResolutions.CollectionChanged += SupportedResolutions_CollectionChanged;
            _verticalIndustries.CollectionChanged += VerticalIndustries_CollectionChanged;
            _additionalFiles.CollectionChanged += AdditionalFiles_CollectionChanged;
        }


        #region Command (DocPath)

        private readonly IRelayCommand _getDocumentationPathCommand;

        public IRelayCommand GetDocumentationPathCommand
        {
            get { return _getDocumentationPathCommand; }
        }

        /// <summary>
        /// The <see cref="CanGetDocumentationPath" /> property's name.
        /// </summary>
        public const string CanGetDocumentationPathPropertyName = "CanGetDocumentationPath";

        /// <summary>
        /// Always true, so the command can always run and never needs to raise a can-execute
        /// change.
        /// </summary>
        public bool CanGetDocumentationPath
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Method form of CanGetDocumentationPath, used as the RelayCommand's can-execute delegate.
        /// </summary>
        public bool GetCanGetDocumentationPath()
        {
            return CanGetDocumentationPath;
        }

        /// <summary>
        /// Asks a message recipient to supply a documentation path and stores any answer through
        /// the DocumentationPath setter. That setter marks the model dirty and rechecks that the
        /// file exists.
        /// </summary>
        public void GetDocumentationPath()
        {
            if (CanGetDocumentationPath)
            {
                var msg = new GetDocumentationPathMessage();

                // Send delivers the message to registered recipients before returning, so a
                // recipient that answers has set DocumentationPath by the next line.
                Messenger.Send(msg);

                // A null path means no recipient answered or the choice was cancelled, and the
                // current path is left unchanged.
                if (msg.DocumentationPath != null)
                {
                    this.DocumentationPath = msg.DocumentationPath;
                }
            }
        }

        #endregion // GetDocumentationPathCommand

        #region ICleanup

        /// <summary>
        /// Detaches the handlers attached in the constructor before the base cleanup runs. Leaving
        /// them attached would keep this model reacting to edits of its own collections after
        /// disposal.
        /// </summary>
        public override void Cleanup()
        {
            _metaParameters.CollectionChanged -= MetaParameters_CollectionChanged;
            _tags.CollectionChanged -= Tags_CollectionChanged;
            _iconFiles.CollectionChanged -= IconFiles_CollectionChanged;
            _enhancements.CollectionChanged -= Enhancements_CollectionChanged;
            _bugFixes.CollectionChanged -= BugFixes_CollectionChanged;
            _supportedAspectRatios.CollectionChanged -= SupportedAspectRatios_CollectionChanged;
            _supportedHardware.CollectionChanged -= SupportedHardware_CollectionChanged;
            _supportedPlatforms.CollectionChanged -= SupportedPlatforms_CollectionChanged;
            _supportedResolutions.CollectionChanged -= SupportedResolutions_CollectionChanged;
            _verticalIndustries.CollectionChanged -= VerticalIndustries_CollectionChanged;
            _additionalFiles.CollectionChanged -= AdditionalFiles_CollectionChanged;

            base.Cleanup();
        }

        #endregion // ICleanup

        #region Serialization

        /// <summary>
        /// Loads a manifest into the editor. Values go through the property setters and collection
        /// updates, so each one raises its change notification and marks the model dirty.
        /// </summary>
        public void Read(SignAppManifest manifest)
        {
            Description = manifest.Description;
            Id = manifest.Id;
            Name = manifest.Name;
            Version = manifest.Version;

            // When the manifest has no condition, ConditionText is not touched and keeps its
            // current text and validity.
            if (manifest.Condition != null)
            {
                ConditionText = ContentFeedJsonSerializer.BooleanValueToJsonString(manifest.Condition);
            }

            // Translations is assigned directly with no notification or dirty mark, unlike the
            // other fields.
            Translations = manifest.Translations;

            // Meta parameters load before the activation check below, because that check reads
            // _metaParameters.
            SetMetaParameters(manifest.MetaParameters);
            Tags.SetItems(manifest.Tags);
            Enhancements.SetItems(manifest.Enhancements);
            BugFixes.SetItems(manifest.BugFixes);
            SupportedAspectRatios.SetItems(manifest.SupportedAspectRatios);
            SupportedPlatforms.SetItems(manifest.SupportedPlatforms);
            SupportedHardware.SetItems(manifest.SupportedHardware);
            SupportedResolutions.SetItems(manifest.SupportedResolutions);
            VerticalIndustries.SetItems(manifest.VerticalIndustries);

            // Collection-changed events alone do not refresh _hasActivationParameterErrors. After
            // a bulk load it is recomputed here, and then IsValid is raised once more so bindings
            // see the final state.
            ComputeIsValidForActivationParameters();
            RaiseIsValidChanged();
        }

        /// <summary>
        /// Wraps each manifest parameter in a view model. Adding the wrappers to MetaParameters
        /// subscribes this model to their property changes through
        /// MetaParameters_CollectionChanged.
        /// </summary>
        public void SetMetaParameters(IEnumerable<SignAppMetaParameter> value)
        {
            MetaParameters.SetItems(value?.Select(mp => new SignAppMetaParameterViewModel(mp)));
            OnPropertyChanged(nameof(MetaParametersPropertyName));
        }

        /// <summary>
        /// Copies the editor state into an existing manifest. It mirrors Read, plus the
        /// documentation path and file lists, which Read does not load.
        /// </summary>
        public void Write(SignAppManifest manifest)
        {
            manifest.Description =          Description;
            manifest.Id =                   Id;
            manifest.Name =                 Name;
            manifest.Version =              Version;

            // Each parameter view model is turned back into a SignAppMetaParameter before the
            // collection is converted.
            manifest.MetaParameters =       Util.CollectionsUtil.NullOrArray(MetaParameters
                                                .Select(mpvm => mpvm.ToMetaParameter()));

            manifest.Tags =                 Util.CollectionsUtil.NullOrArray(Tags);
            manifest.Enhancements =         Util.CollectionsUtil.NullOrArray(Enhancements);
            manifest.BugFixes =             Util.CollectionsUtil.NullOrArray(BugFixes);
            manifest.SupportedAspectRatios =Util.CollectionsUtil.NullOrArray(SupportedAspectRatios);
            manifest.SupportedPlatforms =   Util.CollectionsUtil.NullOrArray(SupportedPlatforms);
            manifest.SupportedHardware =    Util.CollectionsUtil.NullOrArray(SupportedHardware);
            manifest.SupportedResolutions = Util.CollectionsUtil.NullOrArray(SupportedResolutions);
            manifest.VerticalIndustries =   Util.CollectionsUtil.NullOrArray(VerticalIndustries);


            manifest.DocumentationFile =    this.DocumentationPath;
            // Icon files are copied with a plain ToArray rather than NullOrArray, unlike the other
            // lists.
            manifest.IconFiles =            IconFiles.ToArray();
            manifest.AdditionalFiles =      Util.CollectionsUtil.NullOrArray(AdditionalFiles);

            manifest.Translations = this.Translations;
            // The condition is rebuilt from the edited text, which Read produced with
            // BooleanValueToJsonString.
            manifest.Condition = AppUtil.GetCondition(ConditionText);
        }

        #endregion // Serialization

        #region Data

        /// <summary>
        /// Passed through between Read and Write; nothing in this class reads its contents.
        /// </summary>
        public Translations Translations { get; set; }
        /// <summary>
        /// Used only by AddIconFiles to fill in the width and height of icon files that arrive
        /// without a size.
        /// </summary>
        private IImageDimensionsProvider ImageDimensionsProvider { get; }

        #endregion // Data

        #region IsDirty

        /// <summary>
        /// Gets or sets a value indicating whether something has changed but
        /// not been saved.
        /// </summary>
        /// <value>The is dirty.</value>
        public bool IsDirty
        {
            // The model counts as dirty when its own flag is set, or when any meta parameter view
            // model reports IsDirty. Clearing the flag therefore does not make IsDirty false while
            // a child is still dirty.
            get
            {
                if (_isDirty)
                    return true;

                //If something in our child list changed something, we are also dirty.
                return _metaParameters.Any(delegate(SignAppMetaParameterViewModel mp)
                    {
                        return mp.IsDirty;
                    });
            }
            // Private so callers go through MarkDirty and MarkClean, which keep the child flags in
            // step.
            private set
            {
                SetProperty(ref _isDirty, value);
            }
        }
        private bool _isDirty;

        #endregion // IsDirty

        #region IsValid

        /// <summary>
        /// Cached result of the last ActivationParametersAreValid run, read by IsValid. It is
        /// refreshed by Read, by relevant meta parameter property changes, and by direct calls to
        /// ActivationParametersAreValid.
        /// </summary>
        private bool _hasActivationParameterErrors;

        /// <summary>
        /// Raises only the IsValid notification. The validity inputs themselves are kept in fields
        /// that the setters and handlers update beforehand.
        /// </summary>
        private void RaiseIsValidChanged()
        {
            OnPropertyChanged(IsValidPropertyName);
        }

        /// <summary>
        /// The <see cref="IsValid" /> property's name.
        /// </summary>
        public const string IsValidPropertyName = "IsValid";

        /// <summary>
        /// Gets a value indicating whether this instance is valid.
        /// </summary>
        /// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
        public virtual bool IsValid
        {
            // Checks are ordered from cheapest to costliest. The documentation and icon flags are
            // cached values from the last change, so a file deleted afterwards is not noticed
            // until the path or the icon list changes again.
            get
            {
                if (string.IsNullOrWhiteSpace(Name) 
                    || 
                    string.IsNullOrWhiteSpace(Version) 
                    ||
                    !_isDocumentationValid
                    ||
                    !_areIconFilesValid)
                {
                    return false;
                }

                //check all metaparams
                if (!_metaParameters.All(mp => mp.IsValid))
                    return false;

                // Reads the cached flag rather than rerunning the activation check on every get.
                if (_hasActivationParameterErrors)
                    return false;

                // The last gate; IsConditionTextValid is recomputed whenever ConditionText
                // changes.
                return IsConditionTextValid;
            }
        }

        /// <summary>
        /// Runs the check only for its side effect on _hasActivationParameterErrors; the list of
        /// errors is discarded.
        /// </summary>
        private void ComputeIsValidForActivationParameters()
        {
            System.Collections.Generic.IEnumerable<KeyValuePair<string, string>> paramsInError;
            ActivationParametersAreValid(out paramsInError);
        }

        /// <summary>
        /// Reruns the activation check only when the change can affect it. That happens when
        /// another parameter names the changed one as its activation parameter, or when the changed
        /// parameter's Domain changed and it names an activation parameter itself. Parameters
        /// without a name are ignored.
        /// </summary>
        private void HandleParameterViewModelPropertyChanged(
            SignAppMetaParameterViewModel? metaParamViewModel,
            string                         propertyName)
        {
            if (metaParamViewModel == null || string.IsNullOrWhiteSpace(metaParamViewModel.Name))
                return;

            // IsActivationParameter uses the parameter's current name, so after a rename it tests
            // whether others reference the new name.
            var isActivationParam = IsActivationParameter(metaParamViewModel);
            if (!isActivationParam)
            {
                // A Domain change can alter this parameter's ParamControlInfo, so its own
                // ActivationParameterName is checked as well.
                if (propertyName == nameof(metaParamViewModel.Domain))
                {
                    isActivationParam = !string.IsNullOrWhiteSpace(
                        metaParamViewModel.ParamControlInfo.ActivationParameterName);
                }
            }

            if (isActivationParam)
            {
                ComputeIsValidForActivationParameters();
                RaiseIsValidChanged();
            }
        }

        /// <summary>
        /// Checks each named parameter that names an activation parameter, and records at most one
        /// error per parameter (the first failing rule). The target must exist, must be a checkbox
        /// or dropdown, and must accept the configured value. For example, if "Text" names "Show"
        /// and "Show" is a Dropdown without that value, the result is ("Text", "Activation
        /// parameter value … is not valid."). The method returns true when no errors were found.
        /// </summary>
        public bool ActivationParametersAreValid(out IEnumerable<KeyValuePair<string, string>> paramsInError)
        {
            _hasActivationParameterErrors = false;

            var paramsInErrorList = new List<KeyValuePair<string, string>>();
            // Unnamed parameters can neither be looked up as targets nor reported, so they are
            // excluded from both the map and the loop.
            var metaParamVMs = _metaParameters.Where(param => param.Name != null);
            string? message    = null;
            // Keys are parameter names; when two parameters share a name, the first one's control
            // info is the one looked up as an activation target.
            var controlInfoMap = metaParamVMs.GroupBy(m => m.Name!)
                                             .ToDictionary(g => g.Key, g => g.First().ParamControlInfo);
            // The query is evaluated again here; it yields the same named parameters used to build
            // the map.
            foreach (var param in metaParamVMs)
            {
                var paramControlInfo = param.ParamControlInfo;
                // Parameters without an activation link have nothing to check.
                if (string.IsNullOrWhiteSpace(paramControlInfo.ActivationParameterName))
                    continue;

                // The lookup uses an exact, case-sensitive match on the name, because the
                // dictionary uses the default string comparer.
                if (!controlInfoMap.TryGetValue(paramControlInfo.ActivationParameterName, out var activationParameterControlInfo))
                {
                    message = 
                        $"Activation parameter \"{paramControlInfo.ActivationParameterName}\" does not exist.";

                    paramsInErrorList.Add(new KeyValuePair<string, string>(param.Name!, message));
                    continue;
                }

                // Only checkbox and dropdown targets are allowed. A target of any other control
                // type, including Best, produces an error.
                if (activationParameterControlInfo.RecommendedControlType != SignAppMetaParameter.ControlType.Checkbox
                    &&
                    activationParameterControlInfo.RecommendedControlType != SignAppMetaParameter.ControlType.Dropdown)
                {
                    message = 
                        $"Activation parameter \"{paramControlInfo.ActivationParameterName}\" must be a checkbox or a dropdown.";

                    paramsInErrorList.Add(new KeyValuePair<string, string>(param.Name!, message));
                    continue;
                }

                // The configured value must be accepted by the target's own control info and
                // listed among its possible values.
                if (!activationParameterControlInfo.IsValueValidAndInPossibleValues(paramControlInfo.ActivationParameterValue))
                {
                    message =
                        $"Activation parameter value \"{paramControlInfo.ActivationParameterValue}\" is not valid.";

                    paramsInErrorList.Add(new KeyValuePair<string, string>(param.Name!, message));
                    continue;
                }
            }

            paramsInError = paramsInErrorList;

            // Storing the flag here keeps IsValid in step with whatever this method last reported,
            // including calls from outside this class.
            _hasActivationParameterErrors = paramsInError.Any();

            return !_hasActivationParameterErrors;
        }

        /// <summary>
        /// True when some other parameter names this one as its activation parameter. A parameter
        /// whose own name matches is skipped, so a self-reference does not count. An unnamed
        /// parameter is never an activation parameter.
        /// </summary>
        public bool IsActivationParameter(SignAppMetaParameterViewModel parameterViewModel)
        {
            var retVal = false;
            if (!string.IsNullOrWhiteSpace(parameterViewModel.Name))
            {
                // Every parameter that shares the tested name is excluded, so two parameters with
                // the same name do not count as activating each other.
                retVal = _metaParameters.Where(x => x.Name != parameterViewModel.Name)
                                        .Any(x => x.ParamControlInfo.ActivationParameterName == parameterViewModel.Name);
            }
            return retVal;
        }

        #endregion // IsValid

        /// <summary>
        /// Children are cleaned first. Otherwise IsDirty would still report true through a dirty
        /// child after the own flag is cleared.
        /// </summary>
        public void MarkClean()
        {
            foreach (var mpvm in _metaParameters)
            {
                mpvm.MarkClean();
            }
            IsDirty = false;
        }

        /// <summary>
        /// Called by every setter and collection handler; it sets only the model's own flag.
        /// </summary>
        public void MarkDirty()
        {
            IsDirty = true;
        }

        #region Name

        /// <summary>
        /// The <see cref="Name" /> property's name.
        /// </summary>
        public const string NamePropertyName = "Name";

        /// <summary>
        /// Required for validity, so a change also raises IsValid along with marking the model
        /// dirty.
        /// </summary>
        public string? Name
        {
            get
            {
                return _name;
            }

            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(NamePropertyName);
                    MarkDirty();

                    RaiseIsValidChanged();
                }
            }
        }

        
        private string? _name;

        #endregion // Name

        #region Control Types

        /// <summary>
        /// Labels and enum values offered to the view when picking a meta parameter's control type,
        /// in display order.
        /// </summary>
        public List<ControlTypeItem> AvailableControlTypes
        {
            get { return _availableControlTypes; }
        }

        private readonly List<ControlTypeItem> _availableControlTypes = new List<ControlTypeItem>()
        {
            new ControlTypeItem("Best", SignAppMetaParameter.ControlType.Best),
            new ControlTypeItem("Text box", SignAppMetaParameter.ControlType.TextBox),
            new ControlTypeItem("Dropdown", SignAppMetaParameter.ControlType.Dropdown),
            new ControlTypeItem("Checkbox", SignAppMetaParameter.ControlType.Checkbox),
            new ControlTypeItem("Table", SignAppMetaParameter.ControlType.Table),
            new ControlTypeItem("Number spinner", SignAppMetaParameter.ControlType.NumberSpinner),
            new ControlTypeItem("Date picker", SignAppMetaParameter.ControlType.Date),
            new ControlTypeItem("Text format", SignAppMetaParameter.ControlType.TextFormat),
            new ControlTypeItem("Time", SignAppMetaParameter.ControlType.Time),
            new ControlTypeItem("Time span", SignAppMetaParameter.ControlType.TimeSpan),
            new ControlTypeItem("URL", SignAppMetaParameter.ControlType.Url),
            new ControlTypeItem("Content browser", SignAppMetaParameter.ControlType.UrlDialog),
            new ControlTypeItem("Color", SignAppMetaParameter.ControlType.Color),
            new ControlTypeItem("Content feed", SignAppMetaParameter.ControlType.ContentFeed),
            new ControlTypeItem("Hidden", SignAppMetaParameter.ControlType.Hidden),
        };

        #endregion // Control Types

        #region Description

        /// <summary>
        /// The <see cref="Description" /> property's name.
        /// </summary>
        public const string DescriptionPropertyName = "Description";

        /// <summary>
        /// Description has no part in validation, so its setter only notifies and marks the model
        /// dirty.
        /// </summary>
        public string? Description
        {
            get
            {
                return _description;
            }

            set
            {
                if (_description != value)
                {
                    _description = value;
                    OnPropertyChanged(DescriptionPropertyName);
                    MarkDirty();
                }
            }
        }
        private string? _description;

        #endregion // Description

        #region Id

        /// <summary>
        /// Id has no part in validation. Read assigns it from the manifest, and an unchanged value
        /// raises nothing.
        /// </summary>
        public Guid Id
        {
            get
            {
                return _id;
            }

            set
            {
                if (_id != value)
                {
                    _id = value;
                    OnPropertyChanged("Id");
                    MarkDirty();
                }
            }
        }
        private Guid _id;

        #endregion // Id

        #region Version

        /// <summary>
        /// The <see cref="Version" /> property's name.
        /// </summary>
        public const string VersionPropertyName = "Version";

        /// <summary>
        /// Required for validity along with Name, so a change also raises IsValid.
        /// </summary>
        public string? Version
        {
            get
            {
                return _version;
            }

            set
            {
                if (_version != value)
                {
                    _version = value;
                    OnPropertyChanged(VersionPropertyName);
                    MarkDirty();

                    RaiseIsValidChanged();
                }
            }
        }
        private string? _version;

        #endregion // Version

        #region Condition

        /// <summary>
        /// Starts true, so an empty editor that never set a condition is not blocked by this check.
        /// </summary>
        public bool IsConditionTextValid { get; private set; } = true;

        /// <summary>
        /// The <see cref="ConditionText" /> property's name.
        /// </summary>
        public const string ConditionTextPropertyName = "ConditionText";
                
        /// <summary>
        /// Holds the condition as text. Read fills it from the manifest condition, and Write
        /// rebuilds the condition from it with AppUtil.GetCondition.
        /// </summary>
        public string? ConditionText
        {
            get
            {
                return _conditionText;
            }
            
            set
            {
                if (_conditionText != value)
                {
                    _conditionText = value;

                    // Validity is computed before the notifications below, so listeners reacting
                    // to ConditionText or IsValid see the updated flag.
                    IsConditionTextValid = AppUtil.CheckConditionText(value);

                    OnPropertyChanged(ConditionTextPropertyName);
                    MarkDirty();

                    RaiseIsValidChanged();
                }
            }
        }


        private string? _conditionText;

        #endregion // Condition

        #region DocumentationPath

        /// <summary>
        /// The <see cref="DocumentationPath" /> property's name.
        /// </summary>
        public const string DocumentationPathPropertyName = "DocumentationPath";
        private string? _documentationPath;
        /// <summary>
        /// Starts true, which matches an empty path being allowed.
        /// </summary>
        private bool _isDocumentationValid = true;

        public string? DocumentationPath
        {
            get { return _documentationPath; }

            set
            {
                if (_documentationPath != value)
                {
                    _documentationPath = value;
                    OnPropertyChanged(PublishAppViewModel.DocumentationPathPropertyName);
                    MarkDirty();

                    // An empty or null path is valid, which makes documentation optional. A
                    // non-empty path must name an existing file at the moment it is set.
                    _isDocumentationValid = string.IsNullOrEmpty(_documentationPath) || File.Exists(_documentationPath);

                    RaiseIsValidChanged();
                }
            }
        }

        #endregion // DocumentationPath
        
        #region AddIconFilesCommand
        
        private readonly IRelayCommand _addIconFilesCommand;
        /// <summary>
        /// Starts true to match the empty icon list. It is recomputed after every icon list change.
        /// </summary>
        private bool _areIconFilesValid = true;

        public IRelayCommand AddIconFilesCommand
        {
            get { return _addIconFilesCommand; }
        }

        /// <summary>
        /// The <see cref="CanAddIconFiles" /> property's name.
        /// </summary>
        public const string CanAddIconFilesPropertyName = "CanAddIconFiles";

        public bool CanAddIconFiles
        {
            get
            {
                return true;
            }
        }

        public bool GetCanAddIconFiles()
        {
            return CanAddIconFiles;
        }

        /// <summary>
        /// Requests icon files through a message and adds each one not already present. For files
        /// without a size, it reads the dimensions first.
        /// </summary>
        public void AddIconFiles()
        {
            if (CanAddIconFiles)
            {
                var msg = new AddIconFilesMessage();

                Messenger.Send(msg);

                if (msg.IconFiles != null)
                {
                    // Duplicates are checked against the list as it grows, so a file repeated
                    // within one batch is added only once.
                    foreach (var ifile in msg.IconFiles)
                    {
                        // Ignore duplicates.
                        if (this.HasIconFile(ifile.FileName))
                            continue;

                        // Files that already carry a size keep it. Sizes are read only for files
                        // that lack one.
                        if (!ifile.HasSize)
                        {
                            // Files with the .dsapp extension, compared case-insensitively, skip
                            // dimension reading and are added without a size. A name with no
                            // extension yields an empty string here, so its dimensions are read.
                            if (!Path.GetExtension(ifile.FileName).Equals(".dsapp", StringComparison.OrdinalIgnoreCase))
                            {
                                try
                                {
                                    double fileWidth, fileHeight;
                                    this.ImageDimensionsProvider.GetImageDimensions(ifile.FileName, out fileWidth, out fileHeight);

                                    ifile.Width = fileWidth;
                                    ifile.Height = fileHeight;
                                }
                                catch (Exception ex)
                                {
                                    var mi = new MessageInfo(
                                        "Error",
                                        "Error reading icon file: " + ex.Message,
                                        MessageImage.Error);

                                    Messenger.Send(mi);
                                }
                            }
                        }

                        // Each add fires IconFiles_CollectionChanged, which marks the model dirty
                        // and rechecks that every listed icon file exists.
                        _iconFiles.Add(ifile);
                    }
                }
            }
        }

        /// <summary>
        /// Request message for AddIconFiles. A recipient fills IconFiles, and null means nothing
        /// was chosen.
        /// </summary>
        public class AddIconFilesMessage
        {
            public IEnumerable<IconFile>? IconFiles { get; set; }
        }

        #endregion // AddIconFilesCommand

        #region AddAdditionalFilesCommand
        
        private readonly IRelayCommand _addAdditionalFilesCommand;

        public IRelayCommand AddAdditionalFilesCommand
        {
            get { return _addAdditionalFilesCommand; }
        }

        /// <summary>
        /// The <see cref="CanAddAdditionalFiles" /> property's name.
        /// </summary>
        public const string CanAddAdditionalFilesPropertyName = "CanAddAdditionalFiles";

        public bool CanAddAdditionalFiles
        {
            get
            {
                return true;
            }
        }

        public bool GetCanAddAdditionalFiles()
        {
            return CanAddAdditionalFiles;
        }

        /// <summary>
        /// Requests additional file paths through a message and appends those not already listed.
        /// Matching ignores case, and repeats within one batch are also skipped.
        /// </summary>
        public void AddAdditionalFiles()
        {
            if (CanAddAdditionalFiles)
            {
                var msg = new AddAdditionalFilesMessage();

                Messenger.Send(msg);

                if (msg.AdditionalFiles != null)
                {
                    foreach (var afile in msg.AdditionalFiles)
                    {
                        // Ignore duplicates.
                        if (this.HasAdditionalFile(afile))
                            continue;

                        _additionalFiles.Add(afile);
                    }
                }
            }
        }

        /// <summary>
        /// Request message for AddAdditionalFiles. A recipient fills AdditionalFiles, and null
        /// means nothing was chosen.
        /// </summary>
        public class AddAdditionalFilesMessage
        {
            public IEnumerable<string>? AdditionalFiles { get; set; }
        }

        #endregion // AddAdditionalFilesCommand

        #region MetaParameters

        /// <summary>
        /// The <see cref="MetaParameters" /> property's name.
        /// </summary>
        public const string MetaParametersPropertyName = "MetaParameters";

        private readonly ObservableCollection<SignAppMetaParameterViewModel> _metaParameters
            = new ObservableCollection<SignAppMetaParameterViewModel>();

        public ObservableCollection<SignAppMetaParameterViewModel> MetaParameters
        {
            get { return _metaParameters; }
        }

        /// <summary>
        /// Keeps the per-parameter subscriptions in step with the collection. Only Add and Remove
        /// actions attach or detach handlers, and removed parameters are also cleaned up. Every
        /// change of any kind marks the model dirty and raises IsValid.
        /// </summary>
        private void MetaParameters_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (SignAppMetaParameterViewModel gvm in e.NewItems)
                    {
                        gvm.PropertyChanged += MetaParameterViewModel_PropertyChanged;
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    // Removed items are unsubscribed before Cleanup, so their late property
                    // changes no longer reach this model.
                    foreach (SignAppMetaParameterViewModel gvm in e.OldItems)
                    {
                        gvm.PropertyChanged -= MetaParameterViewModel_PropertyChanged;
                        gvm.Cleanup();
                    }
                    break;
            }

            // Runs for every action, including Reset and Move, whether or not a handler was
            // attached or detached above.
            MarkDirty();

            RaiseIsValidChanged();
        }

        /// <summary>
        /// Routes child property changes. Dirty changes bubble up as this model's IsDirty, name,
        /// domain and control changes may affect activation links, and validity changes refresh
        /// IsValid.
        /// </summary>
        private void MetaParameterViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
        {            
            switch (e.PropertyName)
            {
                case nameof(SignAppMetaParameterViewModel.IsDirty):
                    // The getter folds in the child flags, so the notification alone is enough for
                    // bindings to see the new value.
                    OnPropertyChanged(nameof(IsDirty));
                    break;

                // Matches on the literal "Name" because NamePropertyName holds that value. The
                // other two names are matched as literal strings.
                case NamePropertyName:
                case "Domain":
                case "Control":
                    HandleParameterViewModelPropertyChanged(sender as SignAppMetaParameterViewModel, e.PropertyName);
                    break;

                case IsValidPropertyName:
                    RaiseIsValidChanged();
                    break;
            }
        }

        #endregion // MetaParameters

        #region Tags

        /// <summary>
        /// The <see cref="TagsAsString" /> property's name.
        /// </summary>
        public const string TagsAsStringPropertyName = "TagsAsString";

        private readonly ObservableCollection<string> _tags
            = new ObservableCollection<string>();

        public ObservableCollection<string> Tags
        {
            get { return _tags; }
        }

        /// <summary>
        /// Tag changes refresh the text form and mark the model dirty.
        /// </summary>
        private void Tags_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            // Tags is the only list here whose changes also refresh its text form.
            OnPropertyChanged(TagsAsStringPropertyName);
            MarkDirty();
        }

        /// <summary>
        /// Joins tags with ", " for display. Setting the text replaces the tags with the parsed
        /// entries.
        /// </summary>
        public string? TagsAsString
        {
            get { return string.Join(", ", Tags); }

            set
            {
                _tags.SetItems(TextToItems(value));
            }
        }

        /// <summary>
        /// Parses the text as one CSV line with CsvDataParser and drops any empty fields it
        /// returns. The setters of all the text forms share this parser.
        /// </summary>
        private static IEnumerable<string> TextToItems(string? text)
        {
            return CsvDataParser.ParseCsvLine(text)
                                .Where(s => !string.IsNullOrEmpty(s));
        } // End of TextToItems(text)

        #endregion // Tags

        #region Enhancements

        private readonly ObservableCollection<string> _enhancements
            = new ObservableCollection<string>();

        public ObservableCollection<string> Enhancements
        {
            get { return _enhancements; }
        }

        private void Enhancements_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        #endregion // Enhancements

        #region BugFixes

        private readonly ObservableCollection<string> _bugFixes
            = new ObservableCollection<string>();

        public ObservableCollection<string> BugFixes
        {
            get { return _bugFixes; }
        }

        private void BugFixes_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        #endregion // BugFixes

        #region SupportedAspectRatios

        private readonly ObservableCollection<SupportedAspectRatio> _supportedAspectRatios
            = new ObservableCollection<SupportedAspectRatio>();

        public ObservableCollection<SupportedAspectRatio> SupportedAspectRatios
        {
            get { return _supportedAspectRatios; }
        }

        private void SupportedAspectRatios_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// The <see cref="SupportedAspectRatiosAsString" /> property's name.
        /// </summary>
        public const string SupportedAspectRatiosAsStringPropertyName = "SupportedAspectRatiosAsString";

        /// <summary>
        /// The getter uses each ratio's string form. The setter parses each entry and silently
        /// drops any that ParseOrNull rejects, so invalid text shrinks the list instead of failing.
        /// </summary>
        public string? SupportedAspectRatiosAsString
        {
            get { return string.Join(", ", _supportedAspectRatios); }

            set
            {
                _supportedAspectRatios.SetItems(TextToItems(value)
                                                    .Select(s => SupportedAspectRatio.ParseOrNull(s))
                                                    .Where(ar => ar != null));
            }
        }


        #endregion // SupportedAspectRatios

        #region SupportedPlatforms

        private readonly ObservableCollection<string> _supportedPlatforms
            = new ObservableCollection<string>();

        public ObservableCollection<string> SupportedPlatforms
        {
            get { return _supportedPlatforms; }
        }

        private void SupportedPlatforms_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// The <see cref="SupportedPlatformsAsString" /> property's name.
        /// </summary>
        public const string SupportedPlatformsAsStringPropertyName = "SupportedPlatformsAsString";

        /// <summary>
        /// Same comma-separated round trip as TagsAsString, with no further parsing of entries.
        /// </summary>
        public string? SupportedPlatformsAsString
        {
            get { return string.Join(", ", _supportedPlatforms); }

            set
            {
                _supportedPlatforms.SetItems(TextToItems(value));
            }
        }

        #endregion // SupportedPlatforms

        #region SupportedHardware

        private readonly ObservableCollection<string> _supportedHardware
            = new ObservableCollection<string>();

        public ObservableCollection<string> SupportedHardware
        {
            get { return _supportedHardware; }
        }

        private void SupportedHardware_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// The <see cref="SupportedHardwareAsString" /> property's name.
        /// </summary>
        public const string SupportedHardwareAsStringPropertyName = "SupportedHardwareAsString";

        /// <summary>
        /// Same comma-separated round trip as TagsAsString, with no further parsing of entries.
        /// </summary>
        public string? SupportedHardwareAsString
        {
            get { return string.Join(", ", _supportedHardware); }

            set
            {
                _supportedHardware.SetItems(TextToItems(value));
            }
        }

        #endregion // SupportedHardware

        #region SupportedResolutions

        private readonly ObservableCollection<SupportedResolution> _supportedResolutions
            = new ObservableCollection<SupportedResolution>();

        public ObservableCollection<SupportedResolution> SupportedResolutions
        {
            get { return _supportedResolutions; }
        }

        private void SupportedResolutions_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// The <see cref="SupportedResolutionsAsString" /> property's name.
        /// </summary>
        public const string SupportedResolutionsAsStringPropertyName = "SupportedResolutionsAsString";

        /// <summary>
        /// Like SupportedAspectRatiosAsString: entries that SupportedResolution.ParseOrNull cannot
        /// parse are dropped.
        /// </summary>
        public string? SupportedResolutionsAsString
        {
            get { return string.Join(", ", _supportedResolutions); }

            set
            {
                _supportedResolutions.SetItems(TextToItems(value)
                                                .Select(s => SupportedResolution.ParseOrNull(s))
                                                .Where(r => r != null));
            }
        }

        #endregion // SupportedResolutions
        
        #region VerticalIndustries

        private readonly ObservableCollection<string> _verticalIndustries
            = new ObservableCollection<string>();

        public ObservableCollection<string> VerticalIndustries
        {
            get { return _verticalIndustries; }
        }

        private void VerticalIndustries_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            MarkDirty();
        }

        /// <summary>
        /// The <see cref="VerticalIndustriesAsString" /> property's name.
        /// </summary>
        public const string VerticalIndustriesAsStringPropertyName = "VerticalIndustriesAsString";

        /// <summary>
        /// Same comma-separated round trip as TagsAsString, with no further parsing of entries.
        /// </summary>
        public string? VerticalIndustriesAsString
        {
            get { return string.Join(", ", _verticalIndustries); }

            set
            {
                _verticalIndustries.SetItems(TextToItems(value));
            }
        }

        #endregion // VerticalIndustries

        #region IconFiles

        private readonly ObservableCollection<IconFile> _iconFiles = new ObservableCollection<IconFile>();

        public ObservableCollection<IconFile> IconFiles
        {
            get { return _iconFiles; }
        }

        /// <summary>
        /// Uses the same case-insensitive file name match as IndexOfIconFile.
        /// </summary>
        public bool HasIconFile(string path)
        {
            return IndexOfIconFile(path) >= 0;
        }

        /// <summary>
        /// Linear scan that compares file names ignoring case and returns the first match, or -1
        /// when none matches or the list is empty.
        /// </summary>
        public int IndexOfIconFile(string path)
        {
            for (int i = 0; i < _iconFiles.Count; i++)
            {
                if (string.Equals(_iconFiles[i].FileName, path, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Icon validity depends on the whole list. Any change rechecks that every listed file
        /// exists, and an empty list counts as valid.
        /// </summary>
        private void IconFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            this.MarkDirty();

            _areIconFilesValid = _iconFiles.All(p => File.Exists(p.FileName));

            RaiseIsValidChanged();
        }

        /// <summary>
        /// Removes only the first entry whose name matches ignoring case. Returns false when
        /// nothing matched, and in that case the model is not marked dirty.
        /// </summary>
        public bool RemoveIconFile(string path)
        {
            var index = IndexOfIconFile(path);
            if (index >= 0)
            {
                _iconFiles.RemoveAt(index);

                return true;
            }

            return false;
        }

        #endregion // IconFiles

        #region AdditionalFiles

        private readonly ObservableCollection<string> _additionalFiles = new ObservableCollection<string>();

        public ObservableCollection<string> AdditionalFiles
        {
            get { return _additionalFiles; }
        }

        public bool HasAdditionalFile(string path)
        {
            return IndexOfAdditionalFile(path) >= 0;
        }

        /// <summary>
        /// Linear, case-insensitive search over the stored paths that returns the first index, or
        /// -1 when none matches.
        /// </summary>
        public int IndexOfAdditionalFile(string path)
        {
            for (int i = 0; i < _additionalFiles.Count; i++)
            {
                if (string.Equals(_additionalFiles[i], path, StringComparison.OrdinalIgnoreCase))
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// Additional files take no part in validation, so a change here only marks the model
        /// dirty.
        /// </summary>
        private void AdditionalFiles_CollectionChanged(object? sender, NotifyCollectionChangedEventArgs e)
        {
            this.MarkDirty();
        }

        /// <summary>
        /// Removes the first path that matches ignoring case and reports whether anything was
        /// removed.
        /// </summary>
        public bool RemoveAdditionalFile(string path)
        {
            var index = IndexOfAdditionalFile(path);
            if (index >= 0)
            {
                _additionalFiles.RemoveAt(index);

                return true;
            }

            return false;
        }

        #endregion // AdditionalFiles


        /// <summary>
        /// Request message for GetDocumentationPath. A recipient sets DocumentationPath, and null
        /// leaves the current path in place.
        /// </summary>
        public class GetDocumentationPathMessage
        {
            public string? DocumentationPath { get; set; }
        }

        /// <summary>
        /// Immutable pair of a display label and its control type value, used to fill the control
        /// type choices in AvailableControlTypes.
        /// </summary>
        public class ControlTypeItem
        {
            private readonly string _name;
            private readonly SignAppMetaParameter.ControlType _value;

            public ControlTypeItem(string name, SignAppMetaParameter.ControlType value)
            {
                this._name = name;
                this._value = value;
            }

            public string Name { get { return _name; } }

            public SignAppMetaParameter.ControlType Value { get { return _value; } }
        }
    }
}
