/*
 * Backs a dialog for choosing a dynamic URL from one of four tabs: cloud library items, local
 * content items, a file or folder path, or a URL typed into a separate editor. The constructor
 * builds the cloud and content browsers. The caller then sets the visibility and editor flags,
 * optionally calls SetDynamicUrl to pick a starting tab, and finally calls Initialize, which
 * copies those flags into the editor and hooks its StateChanged event. A selection in any browser
 * is turned into a DynamicUrl. The editor and the cloud browser are kept in step, with each
 * handler detaching the other's handler to avoid feedback. The insert commands store the chosen
 * URL in DynamicUrl and then close, which runs Cleanup and raises Closing.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.ViewModels.Preview;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight.Threading;
using ZALVATRO.CloudClient.ContentLibrary;
using Signage.Playlists;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ContentManager.UI.ViewModels.DynamicUrls
{
    /// <summary>Represents the View-Model for the <see cref="UrlBrowseDialog" />.</summary>
    public class UrlBrowseViewModel : MvvmViewModelBase, IAccessTokenContainer
    {
        #region Fields

        /// <summary>
        /// The URL editor is supplied only by Initialize, so every member that reads it
        /// (SelectedDynamicUrl, the URL commands, Cleanup) needs Initialize to have run first.
        /// </summary>
        IDynamicUrlEditor _dynamicUrlEditor;

        /// <summary>
        /// Path shown on the file tab; it is also rewritten from the editor's URL whenever the
        /// editor reports a state change.
        /// </summary>
        string _selectedFileSystemPath;
        string _contentUrlPath;
        int _selectedTabIndex;

        /// <summary>
        /// Each command is created lazily on first access by its property, so these fields stay
        /// null until the view or this class asks for them.
        /// </summary>
        CommunityToolkit.Mvvm.Input.IRelayCommand _insertContentCommand, _selectFileCommand, _selectFolderCommand, _insertFileCommand, _copyUrlCommand, _testUrlCommand,
            _insertUrlCommand;

        /// <summary>
        /// Set once the cloud browser has started loading, so switching back to the cloud tab
        /// doesn't load it again.
        /// </summary>
        bool _cloudLoaded;
        /// <summary>
        /// Fixed in the constructor from the settings; the public setter can only clear it.
        /// </summary>
        bool _isCloudBrowseVisible;

        /// <summary>
        /// Null means no filter; a non-null set always has at least one entry because the setter
        /// drops empty input.
        /// </summary>
        System.Collections.Generic.HashSet<DynamicUrlBehavior> _behaviorFilter;

        #endregion
        #region Enums

        /// <summary>
        /// SelectedTabIndex stores these as ints, so the positions matter: CloudBrowse is 0,
        /// ContentBrowse 1, FileBrowse 2 and UrlBrowse 3.
        /// </summary>
        enum SelectedTab
        {
            CloudBrowse,
            ContentBrowse,
            FileBrowse,
            UrlBrowse
        }

        #endregion
        #region Properties

        public bool IsContentUrlVisible { get; set; } = true;

        #endregion
        #region Constructor

        public UrlBrowseViewModel(IPlayerContext context, IEnumerable<Type> contentTypes, string zalvatroCloudUrl, IContentCreator contentCreator)
        {
            // A null context fails here, because nearly every URL conversion below passes Context
            // along.
            Context = context ?? throw new ArgumentNullException(nameof(context));
            var dataHelper = Context.DataHelper;

            ZalvatroCloudServerUrl = zalvatroCloudUrl;
            // The cloud tab exists only when the settings mark the database as a cloud one;
            // missing settings count as false.
            _isCloudBrowseVisible = dataHelper?.Settings?.IsZalvatroCloudDatabase == true;

            if (IsCloudBrowseVisible)
            {
                // This view-model is passed as the token container, so cloud access reads the
                // AccessToken property below. A missing company id falls back to Guid.Empty.
                var cloudSettings = new CloudAccessSettings { BaseUrl = ZalvatroCloudServerUrl, TokenContainer = this, CompanyId = dataHelper?.Settings?.ZalvatroCloudCompanyId ?? Guid.Empty };
                BrowseCloudItemsViewModel = new(false, cloudSettings);
                // Restricts the cloud browser to the item kinds that match the allowed content
                // types, mapped by GetCloudContentTypes.
                BrowseCloudItemsViewModel.ContentTypes.AddRange(GetCloudContentTypes(contentTypes));
                BrowseCloudItemsViewModel.SelectedItemChanged += BrowseCloudItemsViewModel_SelectedItemChanged;
            }
            // The content browser is always created, even when its tab is later hidden, because
            // EffectiveFileDialogFilter and Cleanup use it unconditionally.
            BrowseContentItemsViewModel = new ContentBrowseViewModel(dataHelper, contentTypes, contentCreator);
            BrowseContentItemsViewModel.SelectedItemChanged += BrowseContentItemsViewModel_SelectedItemChanged;
            ContentPreviewButtonViewModel = new PreviewButtonViewModel(dataHelper);

            DialogCaption = "Dynamic URL";
            IsContentBrowseVisible = true;
            IsFileBrowseVisible = true;
            IsUrlBrowseVisible = true;
            ShowFileBrowseButton = true;
            CanChangeDeploymentBehavior = true;
            CanUpload = true;
            UseValidation = true;
            AllowAllMethods = true;
            // The dialog starts on the cloud tab; Initialize moves it to a visible tab if the
            // cloud tab is hidden, and SetDynamicUrl may choose another first.
            _selectedTabIndex = (int)SelectedTab.CloudBrowse;
        }

        #endregion
        #region Methods

        #region AccessToken
        /// <summary>
        /// Read through the IAccessTokenContainer interface; it is null when no OIDC context
        /// instance exists.
        /// </summary>
        public string AccessToken => OidcContext.Instance?.AccessToken;
        #endregion
        #region ZalvatroCloudServerUrl
        public string ZalvatroCloudServerUrl { get; }
        #endregion
        #region BrowseCloudItemsViewModel
        public ItemBrowseViewModel BrowseCloudItemsViewModel { get; }
        #endregion
        #region BrowseContentItemsViewModel
        public ContentBrowseViewModel BrowseContentItemsViewModel { get; }
        #endregion
        #region ContentPreviewViewModel
        /// <summary>
        /// Created in Initialize, so it is null until then.
        /// </summary>
        public PreviewViewModel ContentPreviewViewModel { get; private set; }
        #endregion
        #region ContentPreviewButtonViewModel
        public PreviewButtonViewModel ContentPreviewButtonViewModel { get; }
        #endregion
        #region Context
        public IPlayerContext Context { get; }
        #endregion
        #region IsCloudBrowseVisible
        public bool IsCloudBrowseVisible
        {
            get => _isCloudBrowseVisible;
            // The &= lets callers hide the cloud tab but never show it when the constructor found
            // no cloud database.
            set => _isCloudBrowseVisible &= value;
        }
        #endregion
        #region IsContentBrowseVisible
        public bool IsContentBrowseVisible { get; set; }
        #endregion
        #region IsFileBrowseVisible
        public bool IsFileBrowseVisible { get; set; }
        #endregion
        #region IsUrlBrowseVisible
        public bool IsUrlBrowseVisible { get; set; }
        #endregion
        #region CanUpload
        public bool CanUpload { get; set; }
        #endregion
        #region CanChangeDeploymentBehavior
        public bool CanChangeDeploymentBehavior { get; set; }
        #endregion
        #region HideDeploymentBehavior
        public bool HideDeploymentBehavior { get; set; }
        #endregion

        /// <summary>
        /// The setter stores its own copy, so later changes to the caller's set have no effect. The
        /// getter is private because the filter is only handed to the editor in Initialize.
        /// </summary>
        public HashSet<DynamicUrlBehavior> BehaviorFilter
        {
            private get => _behaviorFilter;
            set
            {
                // Null or empty input clears the filter instead of storing an empty set.
                _behaviorFilter = null;
                if (value?.Count > 0)
                {
                    _behaviorFilter = new HashSet<DynamicUrlBehavior>(value);
                }
            }
        }

        #region HideDoNotCache
        public bool HideDoNotCache { get; set; }
        #endregion
        #region AllowAllMethods
        public bool AllowAllMethods { get; set; }
        #endregion
        #region ShowFileBrowseButton
        /// <summary>Gets or sets whether to show the File browse button.</summary>
        public bool ShowFileBrowseButton { get; set; }
        #endregion
        #region ShowFolderBrowseButton
        /// <summary>Gets or sets whether to show the Folder browse button.</summary>
        public bool ShowFolderBrowseButton { get; set; }
        #endregion
        #region IsReadOnly
        /// <summary>Gets or sets whether the dialog is readonly.</summary>
        public bool IsReadOnly { get; set; }
        #endregion
        #region FileDialogFilter
        /// <summary>Gets or sets the file-dialog filter.</summary>
        public string FileDialogFilter { get; set; }
        #endregion
        #region ValidExtensions
        /// <summary>
        /// Passed to the editor as is in Initialize; nothing here checks it.
        /// </summary>
        public IEnumerable<string> ValidExtensions { get; set; }
        #endregion
        #region IsEditable
        /// <summary>Gets whether the dialog is NOT readonly.</summary>
        public bool IsEditable
        {
            get { return !IsReadOnly; }
        }
        #endregion
        #region DialogCaption
        public string DialogCaption { get; set; }
        #endregion
        #region EffectiveFileDialogFilter
        /// <summary>
        /// An explicit FileDialogFilter wins. Otherwise the filter comes from the content types,
        /// for example a single allowed type gives that type's filter, while two or more give an
        /// empty string.
        /// </summary>
        public string EffectiveFileDialogFilter
        {
            get
            {
                var filter = FileDialogFilter;

                if (string.IsNullOrWhiteSpace(filter))
                {
                    var contentTypes = BrowseContentItemsViewModel.ContentTypes;
                    // Count() enumerates the sequence, and First() enumerates it again only when
                    // exactly one type is present.
                    filter = contentTypes.Count() == 1 ? ContentDescriptor.FileDialogFilter(contentTypes.First()) : string.Empty;
                }
                return filter;
            }
        }
        #endregion
        #region SelectedFileSystemPath
        public string SelectedFileSystemPath
        {
            get { return _selectedFileSystemPath; }
            set
            {
                if (value != _selectedFileSystemPath)
                {
                    _selectedFileSystemPath = value;
                    OnPropertyChanged(nameof(SelectedFileSystemPath));
                    // InsertFile's availability depends on the path being non-blank, so the
                    // command is refreshed on each change.
                    InsertFileCommand.NotifyCanExecuteChanged();
                }
            }
        }
        #endregion
        #region DynamicUrl
        /// <summary>
        /// The dialog's result. It holds the starting URL from SetDynamicUrl until an insert
        /// command replaces it, and callers read it after Closing.
        /// </summary>
        public DynamicUrl DynamicUrl { get; private set; }
        #endregion
        #region SelectedDynamicUrl
        /// <summary>
        /// This is the URL currently held in the editor, which can differ from DynamicUrl until the
        /// user inserts it.
        /// </summary>
        public DynamicUrl SelectedDynamicUrl
        {
            get => _dynamicUrlEditor.DynamicUrl;
            private set
            {
                _dynamicUrlEditor.DynamicUrl = value;
                // Copy, test and insert depend on the editor's URL, so their CanExecute state is
                // refreshed after each assignment.
                RaiseCanExecuteChangedOnUrlCommands();
            }
        }
        #endregion
        #region UseValidation
        public bool UseValidation { get; set; }
        #endregion
        #region IsDynamicUrlEditorValid
        public bool IsDynamicUrlEditorValid => _dynamicUrlEditor.IsValid;
        #endregion
        #region UploadedFilePath
        public string UploadedFilePath => _dynamicUrlEditor.UploadedFilePath;
        #endregion
        #region SelectedTabIndex
        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                if (value != _selectedTabIndex)
                {
                    _selectedTabIndex = value;

                    OnPropertyChanged(nameof(SelectedTabIndex));

                    // Switching to the cloud tab for the first time starts the cloud load.
                    EnsureCloudLoaded();

                    // CanInsertContent checks which tab is selected, so a tab change can enable or
                    // disable that command.
                    InsertContentCommand.NotifyCanExecuteChanged();
                }
            }
        }
        #endregion
        #region ContentUrlPath
        public string ContentUrlPath
        {
            get { return _contentUrlPath; }
            private set
            {
                if (value != _contentUrlPath)
                {
                    _contentUrlPath = value;
                    OnPropertyChanged(nameof(ContentUrlPath));
                }
            }
        }
        #endregion
        #region Initialize
        /// <summary>
        /// All editor flags are copied once here, so changes to them after Initialize are not
        /// pushed to the editor. Call it after SetDynamicUrl so that the starting URL and tab are
        /// already known.
        /// </summary>
        public void Initialize(PlaylistPlayerService playlistPlayerService, IPreviewControllerService controllerService, IPreviewDataFactory dataFactory, IDynamicUrlEditor dynamicUrlEditor)
        {
            ContentPreviewViewModel = new(playlistPlayerService, controllerService, dataFactory);
            // The preview button shares the preview view-model created just above.
            ContentPreviewButtonViewModel.ContentPreviewViewModel = ContentPreviewViewModel;

            _dynamicUrlEditor = dynamicUrlEditor;
            _dynamicUrlEditor.Context = Context;
            _dynamicUrlEditor.FileDialogFilter = EffectiveFileDialogFilter;
            _dynamicUrlEditor.ShowFolderButton = ShowFolderBrowseButton;
            _dynamicUrlEditor.CanUpload = CanUpload;
            _dynamicUrlEditor.IsReadOnly = IsReadOnly;
            _dynamicUrlEditor.UseValidation = UseValidation;
            _dynamicUrlEditor.AllowAllMethods = AllowAllMethods;
            _dynamicUrlEditor.ValidExtensions = ValidExtensions;
            // The private getter hands over the copy stored by the BehaviorFilter setter, or null
            // when no filter was set.
            _dynamicUrlEditor.BehaviorFilter = BehaviorFilter;

            if (HideDeploymentBehavior)
            {
                _dynamicUrlEditor.HideDeploymentBehavior();
            }

            // From here on, every edit in the editor syncs the file path, the URL commands and the
            // cloud selection.
            _dynamicUrlEditor.StateChanged += DynamicUrlEditor_StateChanged;

            // The tab is corrected first, so that EnsureCloudLoaded only loads when the final tab
            // is the cloud tab.
            EnsureValidVisibleTab();
            EnsureCloudLoaded();

            if (IsContentBrowseVisible)
            {
                // Content items are searched only when their tab is shown, and this runs after
                // SetDynamicUrl may have set the item to preselect.
                BrowseContentItemsViewModel.Find();
            }

            // The editor receives the starting URL unless the content tab is active with a
            // non-empty path, the case where SetDynamicUrl matched a content item. A null URL is
            // passed through as well.
            if (SelectedTabIndex != (int)SelectedTab.ContentBrowse || string.IsNullOrEmpty(DynamicUrl?.Path))
            {
                _dynamicUrlEditor.DynamicUrl = DynamicUrl;
            }
        }

        /// <summary>
        /// Used when there is no starting URL. It prefers content, then file, then URL, never
        /// selects the cloud tab, and leaves the tab as it is when none of the three is visible.
        /// </summary>
        private void SelectDefaultTab()
        {
            if (IsContentBrowseVisible)
            {
                SelectedTabIndex = (int)SelectedTab.ContentBrowse;
                return;
            }

            if (IsFileBrowseVisible)
            {
                SelectedTabIndex = (int)SelectedTab.FileBrowse;
                return;
            }

            if (IsUrlBrowseVisible)
            {
                SelectedTabIndex = (int)SelectedTab.UrlBrowse;
            }
        }

        private void EnsureCloudLoaded()
        {
            // Loads at most once per instance, and only while the cloud tab is both visible and
            // selected.
            if (IsCloudBrowseVisible && !_cloudLoaded && _selectedTabIndex == (int)SelectedTab.CloudBrowse)
            {
                // The flag is set before the asynchronous load is queued, so a second call made
                // before the load finishes does not queue another one.
                _cloudLoaded = true;
                // MvvmLight's dispatcher helper runs the load on the UI thread, at once if already
                // there and otherwise by queuing it.
                DispatcherHelper.CheckBeginInvokeOnUI(async () => await BrowseCloudItemsViewModel.LoadAsync());
            }
        }
        #endregion
        #region SetDynamicUrl
        /// <summary>Sets the specified URL to use when displaying the view.</summary>
        public void SetDynamicUrl(DynamicUrl dynamicUrl)
        {
            // With no URL, only the default tab is chosen, and DynamicUrl is left as it was.
            if (dynamicUrl == null)
            {
                SelectDefaultTab();
                return;
            }
            // The branches are checked in a fixed order: content, file, cloud, then URL. The
            // content tab takes content references, and also URLs with an empty path whose method
            // is not Post.
            if (IsContentBrowseVisible && (dynamicUrl.IsContentUrlReference ||
                (string.IsNullOrEmpty(dynamicUrl.Path) && dynamicUrl.Method != DynamicUrl.RequestMethod.Post && dynamicUrl.Method != DynamicUrl.RequestMethod.Post)))
            {
                // If no matching content is found, the content tab is still selected, but with no
                // preselected item and no content URL path.
                if (dynamicUrl.TryGetContentForContentUrl(Context.DataHelper, out var content))
                {
                    BrowseContentItemsViewModel.InitialSelectedItemId = content.UniqueId;
                    ContentUrlPath = dynamicUrl.ToUrlString(Context);
                }

                SelectedTabIndex = (int)SelectedTab.ContentBrowse;
            }
            else if (IsFileBrowseVisible && dynamicUrl.IsFile(Context))
            {
                // The path is taken only when it is non-empty, so a file URL with an empty path
                // keeps the previous SelectedFileSystemPath.
                var path = PathFromDynamicUrl(dynamicUrl);
                if (!string.IsNullOrEmpty(path))
                {
                    SelectedFileSystemPath = path;
                }

                SelectedTabIndex = (int)SelectedTab.FileBrowse;
            }
            else if (IsCloudBrowseVisible && BrowseCloudItemsViewModel.CanParseDownloadUrl(dynamicUrl.ToUrlString(Context)))
            {
                SelectedTabIndex = (int)SelectedTab.CloudBrowse;
                // SelectedTabIndex already calls EnsureCloudLoaded on a change. This call also
                // covers the case where the tab index was already the cloud tab, so the setter did
                // nothing.
                EnsureCloudLoaded();
                // The matching cloud item is selected asynchronously on the UI thread, after the
                // load has been queued.
                DispatcherHelper.CheckBeginInvokeOnUI(async () => await BrowseCloudItemsViewModel.SelectItemFromUrlAsync(dynamicUrl.ToUrlString(Context)));
            }
            else if (IsUrlBrowseVisible)
            {
                SelectedTabIndex = (int)SelectedTab.UrlBrowse;
            }

            // The URL is stored whichever branch ran, including when no tab could be chosen.
            DynamicUrl = dynamicUrl;
        }
        #endregion
        #region Cleanup
        /// <summary>
        /// Needs Initialize to have run, since it detaches from the editor and cleans up the
        /// preview view-model created there. Cloud cleanup depends on the same visibility flag that
        /// decided whether the cloud browser exists.
        /// </summary>
        public override void Cleanup()
        {
            _dynamicUrlEditor.StateChanged -= DynamicUrlEditor_StateChanged;
            BrowseContentItemsViewModel.SelectedItemChanged -= BrowseContentItemsViewModel_SelectedItemChanged;
            BrowseContentItemsViewModel.Cleanup();
            ContentPreviewViewModel.Cleanup();

            if (IsCloudBrowseVisible)
            {
                BrowseCloudItemsViewModel.SelectedItemChanged -= BrowseCloudItemsViewModel_SelectedItemChanged;
                BrowseCloudItemsViewModel.Cleanup();
                // The cloud browser is disposed as well as cleaned up, so it can't be reused after
                // this.
                BrowseCloudItemsViewModel.Dispose();
            }

            base.Cleanup();
        }
        #endregion
        #region InsertContentCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand InsertContentCommand => _insertContentCommand ?? (_insertContentCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(InsertContent, CanInsertContent));
        #endregion
        #region SelectFileCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand SelectFileCommand => _selectFileCommand ?? (_selectFileCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnShowFileBrowseDialogRequested));
        #endregion
        #region SelectFolderCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand SelectFolderCommand => _selectFolderCommand ?? (_selectFolderCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(OnShowFolderBrowseDialogRequested));
        #endregion
        #region InsertFileCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand InsertFileCommand => _insertFileCommand ?? (_insertFileCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(InsertFile, CanInsertFile));
        #endregion
        #region CopyUrlCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand CopyUrlCommand => _copyUrlCommand ?? (_copyUrlCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(CopyUrl, CanCopyUrl));
        #endregion
        #region TestUrlCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand TestUrlCommand => _testUrlCommand ?? (_testUrlCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(TestUrl, CanTestUrl));
        #endregion
        #region InsertUrlCommand
        public CommunityToolkit.Mvvm.Input.IRelayCommand InsertUrlCommand => _insertUrlCommand ?? (_insertUrlCommand = new CommunityToolkit.Mvvm.Input.RelayCommand(InsertUrl, CanInsertUrl));
        #endregion

        #endregion
        #region Events

        #region Closing
        public event EventHandler Closing;

        /// <summary>
        /// Listeners are told the dialog is done; DynamicUrl holds the result if an insert command
        /// ran.
        /// </summary>
        void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }
        #endregion
        #region ShowFileBrowseDialogRequested
        /// <summary>Occurs when a file browse dialog must be displayed.</summary>
        public event EventHandler<ShowBrowseDialogEventArgs> ShowFileBrowseDialogRequested;

        /// <summary>
        /// Nothing happens when no view listens. The handler can change args.Path, and the returned
        /// path then replaces the selection and rebuilds the editor's URL.
        /// </summary>
        void OnShowFileBrowseDialogRequested()
        {
            if (ShowFileBrowseDialogRequested != null)
            {
                var args = new ShowBrowseDialogEventArgs(EffectiveFileDialogFilter) { Path = SelectedFileSystemPath };
                ShowFileBrowseDialogRequested(this, args);
                SelectedFileSystemPath = args.Path;

                // The new URL keeps the editor's current deployment behavior. A blank path
                // produces null, which clears the editor's URL.
                SelectedDynamicUrl = GenerateDynamicUrlFromSelectedFileSystemPath(SelectedDynamicUrl);
            }
        }
        #endregion
        #region ShowFolderBrowseDialogRequested
        /// <summary>Occurs when a folder browse dialog must be displayed.</summary>
        public event EventHandler<ShowBrowseDialogEventArgs> ShowFolderBrowseDialogRequested;

        void OnShowFolderBrowseDialogRequested()
        {
            if (ShowFolderBrowseDialogRequested != null)
            {
                // Same flow as the file dialog, but the args are built for a folder and carry no
                // file filter.
                var args = new ShowBrowseDialogEventArgs(true) { Path = SelectedFileSystemPath };
                ShowFolderBrowseDialogRequested(this, args);
                SelectedFileSystemPath = args.Path;

                SelectedDynamicUrl = GenerateDynamicUrlFromSelectedFileSystemPath(SelectedDynamicUrl);
            }
        }
        #endregion
        #region CopyUrlRequested
        public event EventHandler CopyUrlRequested;

        /// <summary>
        /// The copy is done by whichever view handles this event; this class only signals it.
        /// </summary>
        void OnCopyUrlRequested()
        {
            CopyUrlRequested?.Invoke(this, EventArgs.Empty);
        }
        #endregion

        #region InsertContent
        /// <summary>
        /// The URL is built from the cloud or content selection before Close, because Close cleans
        /// up the browsers it reads.
        /// </summary>
        void InsertContent()
        {
            SetDynamicUrlFromSelectedContent();
            Close();
        }

        bool CanInsertContent()
        {
            // Read-only dialogs never insert. Otherwise the command needs a valid cloud selection
            // on the cloud tab, or any selected item on the content tab.
            return !IsReadOnly && ((SelectedTabIndex == (int)SelectedTab.CloudBrowse && BrowseCloudItemsViewModel.IsValid) ||
                (SelectedTabIndex == (int)SelectedTab.ContentBrowse && BrowseContentItemsViewModel.SelectedItem != null));
        }
        #endregion
        #region InsertFile
        void InsertFile()
        {
            // Unlike the browse buttons, this takes its deployment behavior from DynamicUrl rather
            // than from the editor's URL.
            SetDynamicUrlFromSelectedFileSystemPath();
            Close();
        }

        bool CanInsertFile()
        {
            return !IsReadOnly && !string.IsNullOrWhiteSpace(SelectedFileSystemPath);
        }
        #endregion
        #region CopyUrl
        /// <summary>
        /// A null or empty editor URL is silently ignored.
        /// </summary>
        void CopyUrl()
        {
            if (!DynamicUrl.IsNullOrEmpty(SelectedDynamicUrl))
            {
                OnCopyUrlRequested();
            }
        }

        bool CanCopyUrl()
        {
            // Copying is offered only for a valid editor URL whose method is Get.
            return IsDynamicUrlEditorValid && SelectedDynamicUrl?.Method == DynamicUrl.RequestMethod.Get;
        }
        #endregion
        #region TestUrl
        void TestUrl()
        {
            // The test itself is carried out by the editor.
            _dynamicUrlEditor.TestUrl();
        }

        bool CanTestUrl() => IsDynamicUrlEditorValid;
        #endregion
        #region InsertUrl
        void InsertUrl()
        {
            // The editor's URL becomes the result as is, even when it is null.
            DynamicUrl = SelectedDynamicUrl;
            Close();
        }

        bool CanInsertUrl() => IsDynamicUrlEditorValid;
        #endregion
        #region EnsureValidVisibleTab
        /// <summary>
        /// If the selected tab is hidden, it moves to the first visible one in enum order. When
        /// every tab is hidden it still falls back to the URL tab.
        /// </summary>
        void EnsureValidVisibleTab()
        {
            if ((SelectedTabIndex == (int)SelectedTab.CloudBrowse && !IsCloudBrowseVisible) || (SelectedTabIndex == (int)SelectedTab.ContentBrowse && !IsContentBrowseVisible) ||
                (SelectedTabIndex == (int)SelectedTab.FileBrowse && !IsFileBrowseVisible) || (SelectedTabIndex == (int)SelectedTab.UrlBrowse && !IsUrlBrowseVisible))
            {
                if (IsCloudBrowseVisible)
                {
                    SelectedTabIndex = (int)SelectedTab.CloudBrowse;
                }
                else if (IsContentBrowseVisible)
                {
                    SelectedTabIndex = (int)SelectedTab.ContentBrowse;
                }
                else if (IsFileBrowseVisible)
                {
                    SelectedTabIndex = (int)SelectedTab.FileBrowse;
                }
                else
                {
                    SelectedTabIndex = (int)SelectedTab.UrlBrowse;
                }
            }
        }
        #endregion
        #region SetDynamicUrlFromSelectedFileSystemPath
        void SetDynamicUrlFromSelectedFileSystemPath()
        {
            // Leaves DynamicUrl unchanged when the path is blank, because the generator then
            // returns null.
            var url = GenerateDynamicUrlFromSelectedFileSystemPath(DynamicUrl);
            if (url != null)
            {
                DynamicUrl = url;
            }
        }
        #endregion
        #region SetDynamicUrlFromSelectedContent
        void SetDynamicUrlFromSelectedContent()
        {
            // Only one of these can return a URL, since each one checks for its own tab.
            var url = GetSelectedCloudUrl() ?? GetSelectedContentUrl();
            if (url != null)
            {
                DynamicUrl = url;
            }
        }

        DynamicUrl GetSelectedCloudUrl()
        {
            DynamicUrl result = null;
            // Returns null unless the cloud tab is selected and the cloud browser reports a valid
            // selection.
            if (SelectedTabIndex == (int)SelectedTab.CloudBrowse && BrowseCloudItemsViewModel.IsValid)
            {
                // Cloning keeps the editor's method and other settings and replaces only the path.
                // When both URLs are null, a new URL is created instead.
                var dynamicUrl = (SelectedDynamicUrl ?? DynamicUrl)?.Clone() as DynamicUrl ?? new DynamicUrl(BrowseCloudItemsViewModel.SelectedItem.DownloadPath);
                dynamicUrl.Path = BrowseCloudItemsViewModel.SelectedItem.DownloadPath;
                result = dynamicUrl;
            }
            return result;
        }

        DynamicUrl GetSelectedContentUrl()
        {
            DynamicUrl result = null;
            // Returns null unless the content tab is selected and an item is chosen.
            if (SelectedTabIndex == (int)SelectedTab.ContentBrowse && BrowseContentItemsViewModel.SelectedItem != null)
            {
                var currentUrl = DynamicUrl;
                // The URL points to the content item by its unique id instead of to a file path.
                var contentUrl = new DynamicUrl(DynamicUrl.GenerateContentUrlReferencePath(BrowseContentItemsViewModel.SelectedItem.UniqueId));

                if (currentUrl != null)
                {
                    // Only the deployment behavior is carried over from the current result; method
                    // and other settings start fresh.
                    contentUrl.DeploymentBehavior = currentUrl.DeploymentBehavior;
                }

                result = contentUrl;
            }
            return result;
        }
        #endregion
        #region GenerateDynamicUrlFromSelectedFileSystemPath
        /// <summary>
        /// Builds a new URL from the selected path and copies only the deployment behavior from
        /// existingUrl. It returns null for a blank path, and a null existingUrl leaves the new
        /// URL's defaults in place.
        /// </summary>
        DynamicUrl GenerateDynamicUrlFromSelectedFileSystemPath(DynamicUrl existingUrl)
        {
            DynamicUrl result = null;

            if (!string.IsNullOrWhiteSpace(SelectedFileSystemPath))
            {
                var sourceUrl = existingUrl;
                var fileUrl = new DynamicUrl(SelectedFileSystemPath);

                if (sourceUrl != null)
                {
                    fileUrl.DeploymentBehavior = sourceUrl.DeploymentBehavior;
                }

                result = fileUrl;
            }

            return result;
        }
        #endregion
        #region Event handlers
        void BrowseCloudItemsViewModel_SelectedItemChanged(object sender, EventArgs e)
        {
            // A null result, for example when the cloud tab is not selected, leaves the editor
            // untouched.
            var cloudUrl = GetSelectedCloudUrl();
            if (cloudUrl != null)
            {
                // Detaching the handler around the assignment keeps any StateChanged raised by it
                // from running DynamicUrlEditor_StateChanged, which would push the same URL back
                // into the cloud browser. The finally block always reattaches it.
                _dynamicUrlEditor.StateChanged -= DynamicUrlEditor_StateChanged;
                try
                {
                    SelectedDynamicUrl = cloudUrl;
                }
                finally
                {
                    _dynamicUrlEditor.StateChanged += DynamicUrlEditor_StateChanged;
                }
            }

            // The cloud browser's validity may have changed, so the insert command is refreshed
            // even when no URL was built.
            InsertContentCommand.NotifyCanExecuteChanged();
        }

        void BrowseContentItemsViewModel_SelectedItemChanged(object sender, EventArgs e)
        {
            // The preview follows the selected item and falls back to Guid.Empty when nothing is
            // selected.
            ContentPreviewButtonViewModel.PreviewItemId = BrowseContentItemsViewModel.SelectedItem?.UniqueId ?? Guid.Empty;

            var contentUrl = GetSelectedContentUrl();

            // The path shown for the content URL is cleared when there is no selection or the
            // generated URL is empty.
            ContentUrlPath = DynamicUrl.IsNullOrEmpty(contentUrl) ? null : contentUrl.ToUrlString(Context);

            InsertContentCommand.NotifyCanExecuteChanged();
        }

        /// <summary>
        /// Declared async void because it is an event handler; the cloud selection below completes
        /// after the handler has returned to the event source.
        /// </summary>
        async void DynamicUrlEditor_StateChanged(object sender, EventArgs e)
        {
            // When the editor's URL is not a file, or the file tab is hidden, this clears the file
            // path to null.
            SelectedFileSystemPath = PathFromDynamicUrl(_dynamicUrlEditor.DynamicUrl);
            RaiseCanExecuteChangedOnUrlCommands();

            if (IsCloudBrowseVisible && _dynamicUrlEditor.DynamicUrl != null)
            {
                // The cloud browser's own handler is detached while it selects the matching item,
                // so that selection doesn't write a URL back into the editor.
                BrowseCloudItemsViewModel.SelectedItemChanged -= BrowseCloudItemsViewModel_SelectedItemChanged;
                try
                {
                    await BrowseCloudItemsViewModel.SelectItemFromUrlAsync(_dynamicUrlEditor.DynamicUrl.ToUrlString(Context));
                }
                finally
                {
                    BrowseCloudItemsViewModel.SelectedItemChanged += BrowseCloudItemsViewModel_SelectedItemChanged;
                }
            }
        }
        #endregion
        #region PathFromDynamicUrl
        /// <summary>
        /// Returns the URL's path only when the file tab is visible and the URL is a non-empty file
        /// URL; every other case returns null.
        /// </summary>
        string PathFromDynamicUrl(DynamicUrl dynamicUrl)
        {
            string result = null;

            // A null URL gives a null path.
            if (IsFileBrowseVisible && dynamicUrl != null && dynamicUrl.IsFile(Context))
            {
                var path = dynamicUrl.Path;
                if (!string.IsNullOrEmpty(path))
                {
                    result = path;
                }
            }
            return result;
        }
        #endregion
        #region Close
        /// <summary>
        /// Cleanup runs before Closing is raised, so Closing listeners see the browsers and the
        /// editor already detached.
        /// </summary>
        void Close()
        {
            Cleanup();
            OnClosing();
        }
        #endregion
        #region RaiseCanExecuteChangedOnUrlCommands
        /// <summary>
        /// Called whenever the editor's URL may have changed, because all three commands read its
        /// validity or method.
        /// </summary>
        void RaiseCanExecuteChangedOnUrlCommands()
        {
            InsertUrlCommand.NotifyCanExecuteChanged();
            TestUrlCommand.NotifyCanExecuteChanged();
            CopyUrlCommand.NotifyCanExecuteChanged();
        }
        #endregion

        /// <summary>
        /// Passes straight through to the content browser.
        /// </summary>
        public Guid FilteredContent
        {
            get => BrowseContentItemsViewModel.FilteredContent;
            set => BrowseContentItemsViewModel.FilteredContent = value;
        }

        /// <summary>
        /// Maps allowed content types to the cloud item kinds. Types not matched here add nothing,
        /// and null input gives an empty sequence.
        /// </summary>
        static IEnumerable<ItemSubType> GetCloudContentTypes(IEnumerable<Type> contentTypes)
        {
            var subTypes = new List<ItemSubType>();

            if (contentTypes != null)
            {
                foreach (var type in contentTypes)
                {
                    if (type == typeof(ImageContent))
                    {
                        subTypes.Add(ItemSubType.Image);
                        subTypes.Add(ItemSubType.Image);
                    }
                    else if (type == typeof(VideoContent))
                    {
                        subTypes.Add(ItemSubType.Video);
                        subTypes.Add(ItemSubType.Audio);
                        subTypes.Add(ItemSubType.Image);
                    }
                    else if (type == typeof(EventListContent) || type == typeof(ContentFeedContent))
                    {
                        subTypes.Add(ItemSubType.Table);
                        subTypes.Add(ItemSubType.Table);
                    }
                    else if (type == typeof(ChartContent))
                    {
                        subTypes.Add(ItemSubType.Table);
                    }
                    else if (type == typeof(HtmlAppContent))
                    {
                        subTypes.Add(ItemSubType.HtmlApp);
                        subTypes.Add(ItemSubType.HtmlApp);
                    }
                    else if (type == typeof(MapContent))
                    {
                        subTypes.Add(ItemSubType.Image);
                    }
                    else if (type == typeof(PowerPointContent))
                    {
                        subTypes.Add(ItemSubType.Presentation);
                    }
                    else if (type == typeof(PdfContent))
                    {
                        subTypes.Add(ItemSubType.Pdf);
                    }
                    else if (type == typeof(TextContent) || type == typeof(DocumentContent))
                    {
                        subTypes.Add(ItemSubType.Document);
                        subTypes.Add(ItemSubType.Document);
                    }
                    else if (type == typeof(ExcelContent))
                    {
                        subTypes.Add(ItemSubType.Spreadsheet);
                    }
                    else if (type == typeof(FlashContent) || type == typeof(QuickTimeContent))
                    {
                        subTypes.Add(ItemSubType.Video);
                    }
                    else if (type == typeof(SignApp))
                    {
                        subTypes.Add(ItemSubType.App);
                    }
                    else if (type == typeof(MixerContent))
                    {
                        subTypes.Add(ItemSubType.Mixer);
                    }
                }
            }

            // Distinct keeps the first occurrence of each kind. For example, [ImageContent,
            // VideoContent] gives Image, then Video and Audio, because the Image added by
            // VideoContent is already present.
            return subTypes.Distinct();
        }
        #endregion
    }
}
