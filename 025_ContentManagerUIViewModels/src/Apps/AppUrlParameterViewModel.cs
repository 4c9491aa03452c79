/*
 * Provides URL app parameters in three layers. AppUrlParameterViewModel edits the string value
 * directly and adds file and folder browse commands, enabled by flags in the control kind.
 * AppUrlDialogParameterViewModel adds a browse dialog over content, cloud, file and dynamic URLs
 * and keeps a display string beside the stored value. When the value resolves to a display string,
 * that string is shown read-only. Otherwise the raw text is editable and writes through to
 * StringValue. AppUrlDialogJsonParameterViewModel turns text editing off, stores the chosen
 * DynamicUrl as JSON, and remembers the object so the dialog can reopen on it.
 */
using System;
using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.ViewModels.DynamicUrls;
using ContentManager.Util;
using ZalvaTro.Download.Context;
using ZalvaTro.Serialization;
using ZALVATRO.Import.Apps;

namespace ContentManager.UI.ViewModels.Apps
{
    public class AppUrlParameterViewModel : AppStringParameterViewModel
    {
        #region Fields
        private readonly IAppConfigurationDialogRequests _appDialogRequests;
        private IRelayCommand _selectFileCommand;
        private IRelayCommand _selectFolderCommand;
        #endregion

        #region Construction
        public AppUrlParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests)
            : base(metaParameter, context, translations, valueInfo, controlInfo)
        {
            _appDialogRequests = dialogRequests;

            // Kind is a bit set, and each capability is on only when its flag is present. For
            // example, a kind holding both File and Directory enables both browse commands.
            CanSelectFile = (ParameterControlInfo.UrlControlKind.File & controlInfo.Kind) == ParameterControlInfo.UrlControlKind.File;
            CanSelectFolder = (ParameterControlInfo.UrlControlKind.Directory & controlInfo.Kind) == ParameterControlInfo.UrlControlKind.Directory;
        }
        #endregion

        #region Public Properties
        public bool CanSelectFile { get; }

        public bool CanSelectFolder { get; }

        public IRelayCommand SelectFileCommand => _selectFileCommand ??= new RelayCommand(OnSelectFileRequested);

        public IRelayCommand SelectFolderCommand => _selectFolderCommand ??= new RelayCommand(OnSelectFolderRequested);
        #endregion

        #region Protected Properties
        protected IAppConfigurationDialogRequests AppDialogRequests => _appDialogRequests;
        #endregion

        #region Private Methods
        private void OnSelectFileRequested()
        {
            var fileSelection = _appDialogRequests.ShowFileBrowseDialog();
            // A null selection leaves the current value unchanged.
            if (fileSelection != null)
            {
                StringValue = fileSelection;
            }
        }

        private void OnSelectFolderRequested()
        {
            var folderSelection = _appDialogRequests.ShowFolderBrowseDialog();
            if (folderSelection != null)
            {
                StringValue = folderSelection;
            }
        }
        #endregion
    }

    public class AppUrlDialogParameterViewModel : AppUrlParameterViewModel
    {
        #region Fields
        private IRelayCommand _selectUrlCommand;
        private string _displayString;
        private bool _isTextEditable;
        #endregion

        #region Construction
        public AppUrlDialogParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests)
            : base(metaParameter, context, translations, valueInfo, controlInfo, dialogRequests)
        {
            // The context is kept to resolve display strings and to build the browse view model.
            Context = context;

            // Editing support is switched on before SetDisplayString runs. The JSON subclass turns
            // it off after this constructor returns.
            SupportsIsTextEditable = true;
            IsTextEditable = true;

            CanSelectContentUrl = (ParameterControlInfo.UrlControlKind.Content & controlInfo.Kind) == ParameterControlInfo.UrlControlKind.Content;
            CanSelectCloudUrl = (ParameterControlInfo.UrlControlKind.Cloud & controlInfo.Kind) == ParameterControlInfo.UrlControlKind.Cloud;
            CanSelectDynamicUrl = (ParameterControlInfo.UrlControlKind.DynamicUrl & controlInfo.Kind) == ParameterControlInfo.UrlControlKind.DynamicUrl;

            // Sets the initial display text from the value the base constructor loaded.
            SetDisplayString(StringValue);
        }
        #endregion

        #region Public Properties
        private bool CanSelectContentUrl { get; }

        private bool CanSelectCloudUrl { get; }

        private bool CanSelectDynamicUrl { get; }

        protected IPlayerContext Context { get; }

        protected bool SupportsIsTextEditable { get; set; }

        public System.Collections.Generic.IEnumerable<Type> ContentTypes => ControlInfo.ContentTypes;

        public string DisplayStringValue
        {
            get => _displayString;
            set
            {
                if (_displayString != value)
                {
                    _displayString = value;
                    OnPropertyChanged(nameof(DisplayStringValue));

                    // When the text is editable, the display text is the value itself and is
                    // written through. In read-only mode the display string is only a rendering
                    // and must not overwrite StringValue.
                    if (IsTextEditable)
                    {
                        StringValue = value;
                    }
                }
            }
        }

        public bool IsTextEditable
        {
            get
            {
                // Without support, the property always reads false and the setter ignores writes.
                if (!SupportsIsTextEditable)
                {
                    return false;
                }

                return _isTextEditable;
            }
            set
            {
                if (SupportsIsTextEditable && value != _isTextEditable)
                {
                    _isTextEditable = value;
                    OnPropertyChanged(nameof(IsTextEditable));
                }
            }
        }

        public IRelayCommand SelectUrlCommand => _selectUrlCommand ??= new RelayCommand(OnSelectUrlRequested);

        public override string StringResultValue
        {
            get
            {
                string result = null;
                if (IsInEditMode)
                {
                    // Editable text returns what is typed. Otherwise the stored value is returned,
                    // which for the JSON variant is the serialized URL.
                    result = IsTextEditable ? DisplayStringValue : StringValue;
                }

                return result;
            }
        }
        #endregion

        #region Protected Methods
        protected override void OnIsInEditModeChanged(bool newValue)
        {
            // Leaving edit mode clears both the display and the stored value and restores
            // editability.
            if (!newValue)
            {
                DisplayStringValue = null;
                StringValue = null;
                IsTextEditable = true;
            }

            base.OnIsInEditModeChanged(newValue);
        }

        private void OnSelectUrlRequested()
        {
            var urlBrowseInputDataEventArgs = AppDialogRequests.GetUrlBrowseInputData();
            // Each dialog section follows a capability flag. File browsing appears when either
            // file or folder selection is allowed.
            var urlBrowseViewModel = new UrlBrowseViewModel(Context, ContentTypes, urlBrowseInputDataEventArgs.ZalvatroCloudServerUrl, urlBrowseInputDataEventArgs.ContentCreator)
            {
                IsCloudBrowseVisible = CanSelectCloudUrl,
                IsContentBrowseVisible = CanSelectContentUrl,
                IsFileBrowseVisible = CanSelectFile || CanSelectFolder,
                IsUrlBrowseVisible = CanSelectDynamicUrl,
                ShowFolderBrowseButton = CanSelectFolder,
                ShowFileBrowseButton = CanSelectFile
            };

            // The dialog is seeded through the overridable GetDynamicUrl, which builds from
            // StringValue here and returns the remembered object in the JSON subclass.
            var dynamicUrl = GetDynamicUrl();
            urlBrowseViewModel.SetDynamicUrl(dynamicUrl);

            // Only a confirmed dialog applies its result.
            if (AppDialogRequests.ShowUrlBrowseDialog(urlBrowseViewModel, out var returnedDynamicUrl))
            {
                HandleShowUrlBrowseDialogResult(returnedDynamicUrl);
            }
        }

        protected virtual void HandleShowUrlBrowseDialogResult(DynamicUrl dynamicUrl)
        {
            // A null result clears both the display and the value. StringValue is also set
            // directly because SetDisplayString writes it only when the text ends up editable.
            var urlPath = dynamicUrl?.Path;
            SetDisplayString(urlPath);
            StringValue = urlPath;
        }

        protected virtual DynamicUrl GetDynamicUrl()
        {
            return new DynamicUrl(StringValue);
        }

        protected void SetDisplayString(string stringValue)
        {
            string displayString = null;
            if (!string.IsNullOrWhiteSpace(stringValue))
            {
                displayString = DynamicUrlDisplayString.GetDisplayString(stringValue, Context, out _);
            }

            // Order matters: editability is decided before DisplayStringValue is assigned, so a
            // resolved display string is shown without being copied into StringValue. A value with
            // no display string stays editable and shows its raw text.
            IsTextEditable = string.IsNullOrWhiteSpace(displayString);
            DisplayStringValue = IsTextEditable ? stringValue : displayString;
        }

        protected override string GetFallbackDisplayText(string fallbackValue)
        {
            return "(url data)";
        }
        #endregion
    }

    public class AppUrlDialogJsonParameterViewModel : AppUrlDialogParameterViewModel
    {
        #region Fields
        private DynamicUrl _dynamicUrl;
        #endregion

        #region Construction
        public AppUrlDialogJsonParameterViewModel(
            SignAppMetaParameter metaParameter,
            IPlayerContext context,
            Translations translations,
            AppConfigValueInfo valueInfo,
            ParameterControlInfo controlInfo,
            IAppConfigurationDialogRequests dialogRequests)
            : base(metaParameter, context, translations, valueInfo, controlInfo, dialogRequests)
        {
            // The base constructor has already run SetDisplayString on the raw JSON text with
            // editing supported. Turning support off makes IsTextEditable read false from here on.
            SupportsIsTextEditable = false;

            // The object is kept and its Path shown only when StringValue parses as DynamicUrl
            // JSON.
            if (JsonSerializer.TryParseJsonString<DynamicUrl>(StringValue, out var dynamicUrl))
            {
                _dynamicUrl = dynamicUrl;
                SetDisplayString(dynamicUrl.Path);
            }
        }
        #endregion

        #region Protected Methods
        protected override void HandleShowUrlBrowseDialogResult(DynamicUrl dynamicUrl)
        {
            _dynamicUrl = dynamicUrl;

            var urlPath = dynamicUrl?.Path;
            SetDisplayString(urlPath);
            // The stored value is DynamicLocationModel JSON rather than the path, so the display
            // string and the stored value differ.
            StringValue = dynamicUrl == null
                ? null
                : System.Text.Json.JsonSerializer.Serialize(new DynamicLocationModel(dynamicUrl), JsonUtil.SerializerOptions);
        }

        protected override DynamicUrl GetDynamicUrl()
        {
            // Returns the remembered object, which is null until a parse or a dialog sets it,
            // instead of rebuilding one from the JSON text.
            return _dynamicUrl;
        }

        protected override void OnIsInEditModeChanged(bool newValue)
        {
            if (!newValue)
            {
                // The object is cleared before the base resets the text, so a later dialog does
                // not reopen on the old URL.
                _dynamicUrl = null;
            }

            base.OnIsInEditModeChanged(newValue);
        }
        #endregion
    }
}
