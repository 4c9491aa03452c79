/*
 * Runs a dialog that publishes an app to a cloud content library. The user enters a name, a
 * description and condition text, and picks a target folder; if no folder is picked, the root
 * folder is used. On confirm, the view model lists the apps already in that folder. If one has the
 * same name, it raises a replace prompt. When replacement is chosen, it fetches the existing app
 * through the download cache to read its manifest version and increments it. Dialogs, errors and
 * closing all go out as events. A shared _isClosing flag makes late async results do nothing, and
 * the caller reads the outcome through the Write methods.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Apps;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.Util;
using ZalvaTro.Deploy;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.CloudClient.ContentLibrary;
using static Logging;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;

namespace ContentManager.UI.ViewModels.Cloud.Apps;

public class PublishCloudAppViewModel : MvvmViewModelBase, ICachedDocumentListener
{
    private bool _canPublish;
    private string _description;
    private bool _isClosing;
    private string _name;
    /// <summary>
    /// Set when Accept puts a synthetic root folder into _selectedFolder; every path that leaves
    /// the dialog open removes it again, so the user's "no folder" choice is kept.
    /// </summary>
    private bool _resetFolder;
    private ItemViewModelBase _selectedFolder;
    private string _statusMessage;
    private string _conditionText;
    private bool _hasConditionError;

    /// <summary>
    /// Starts as "/" to match what the SelectedFolder setter shows when no folder is chosen.
    /// </summary>
    private string _selectedFolderName = "/";

    /// <summary>
    /// The context is required, but the connection properties may be null; LoadAsync then simply
    /// skips the folder preselection.
    /// </summary>
    public PublishCloudAppViewModel( CloudAccessSettings settings,
                                     SftpConnectionProperties connectionProperties, IPlayerContext context)
    {
        Client = ZALVATRO.CloudClient.ContentLibrary.ContentLibraryClientFactory.CreateContentLibraryClient( settings.BaseUrl, settings.TokenContainer, settings.CompanyId );

        ConnectionProperties = connectionProperties;
        Context = context ?? throw new ArgumentNullException( nameof( context ) );

        // Folder-browser errors are forwarded through this view model's own Error event.
        FolderViewModel = new ItemBrowseDialogViewModel( true, settings );
        FolderViewModel.ControlViewModel.Error += FolderViewModel_Error;

        SelectFolderCommand = new RelayCommand( SelectFolder );
        OkCommand = new AsyncRelayCommand( Accept );
        CancelCommand = new RelayCommand( Cancel );
    }

    /// <summary>
    /// Every name change re-evaluates CanPublish, because a blank name blocks publishing.
    /// </summary>
    public string Name {
        get => _name;
        set {
            SetProperty(ref _name, value, nameof(Name));
            SetCanPublish();
        }
    }

    public string Description {
        get => _description;
        set => SetProperty(ref _description, value, nameof(Description));
    }

    /// <summary>
    /// Change notification and validation run only when the text actually differs; an invalid
    /// condition sets HasConditionError, which in turn disables publishing.
    /// </summary>
    public string ConditionText {
        get => _conditionText;
        set {
            if (SetProperty(ref _conditionText, value, nameof(ConditionText)))
            {
                HasConditionError = !AppUtil.CheckConditionText(value);
                SetCanPublish();
            }
        }
    }

    public bool HasConditionError {
        get => _hasConditionError;
        private set => SetProperty(ref _hasConditionError, value, nameof(HasConditionError));
    }

    /// <summary>
    /// Written by whoever handles ShowReplaceDialogRequested; Accept reads it only after that
    /// dialog returns true.
    /// </summary>
    public bool Replace { get; set; } = false;

    public string ReplaceId { get; private set; } = null;

    /// <summary>
    /// Stays "1" for a new app; CachedDocumentChanged replaces it with the existing app's version
    /// plus one, and OnError resets it.
    /// </summary>
    public string Version { get; private set; } = "1";

    /// <summary>
    /// The folder is stored without change notification; only the display name raises
    /// PropertyChanged, and a null folder shows as "/".
    /// </summary>
    public ItemViewModelBase SelectedFolder {
        get => _selectedFolder;
        set {
            _selectedFolder = value;
            SelectedFolderName = value?.FullName ?? "/";
        }
    }

    public string SelectedFolderName {
        get => _selectedFolderName;
        private set => SetProperty(ref _selectedFolderName, value, nameof(SelectedFolderName));
    }

    /// <summary>
    /// Built from the current Name and SelectedFolderName at the moment it is read, so it is
    /// correct only after Accept has found a match.
    /// </summary>
    public string ReplacementMessage =>
        $"'{Name}' found in '{SelectedFolderName}' folder.";

    public string StatusMessage {
        get => _statusMessage;
        private set => SetProperty( ref _statusMessage, value, nameof( StatusMessage ) );
    }

    public bool CanPublish {
        get => _canPublish;
        private set => SetProperty( ref _canPublish, value, nameof( CanPublish ) );
    }

    private ZALVATRO.CloudClient.ContentLibrary.IContentLibraryClient Client { get; }
    private SftpConnectionProperties ConnectionProperties { get; }
    public IPlayerContext Context { get; set; }
    private ItemBrowseDialogViewModel FolderViewModel { get; }

    public IRelayCommand SelectFolderCommand { get; }
    public IRelayCommand OkCommand { get; }
    public IRelayCommand CancelCommand { get; }

    public event EventHandler<FieldEventArgs<bool>> CloseRequested;

    /// <summary>
    /// The flag is set before handlers run, so cache callbacks or awaits that finish during or
    /// after closing exit early.
    /// </summary>
    protected void OnCloseRequested( FieldEventArgs<bool> e )
    {
        _isClosing = true;
        CloseRequested?.Invoke( this, e );
    }

    public event EventHandler<ItemBrowseDialogEventArgs> ShowFolderDialogRequested;

    protected void OnShowFolderDialogRequested( ItemBrowseDialogEventArgs e )
    {
        ShowFolderDialogRequested?.Invoke( this, e );
    }
    
    public event EventHandler<PublishCloudAppEventArgs> ShowReplaceDialogRequested;

    protected void OnShowReplaceDialogRequested( PublishCloudAppEventArgs e )
    {
        ShowReplaceDialogRequested?.Invoke( this, e );
    }

    public event EventHandler<FieldEventArgs<string>> Error;

    protected virtual void OnError( FieldEventArgs<string> e )
    {
        Error?.Invoke( this, e );
    }

    private void FolderViewModel_Error( object sender, FieldEventArgs<string> e )
    {
        OnError( e );
    }

    /// <summary>
    /// When the saved connection points at a content-library path, that folder is preselected in
    /// the browser. A 403 response becomes a user-facing authorization message without being
    /// logged; any other failure is logged as a warning and reported generically.
    /// </summary>
    public async Task LoadAsync()
    {
        try
        {
            if (ConnectionProperties?.Protocol == Protocol.ContentLibrary && !string.IsNullOrWhiteSpace(ConnectionProperties.Path))
            {
                ItemViewModelBase folder = await FolderViewModel.ControlViewModel.SelectItemAsync(
                    new ItemMetadata
                    {
                        ItemType = ItemType.Folder,
                        ItemId = ConnectionProperties.Path
                    } );

                SelectedFolder = folder;
            }
        }
        catch ( Exception ex )
        {
            string message;
            if (ex is BasicHttpResponseException { StatusCode: System.Net.HttpStatusCode.Forbidden })
            {
                message = "The user has not been authorized to access Cloud Library.";
            }
            else
            {
                message = "Error loading for upload.";
                Logger.Warn( message, ex );
            }

            OnError( FieldEventArgs.Create( message ) );
        }
    }

    /// <summary>
    /// Seeds the browser with the current folder, then raises the request and expects the handler
    /// to show the dialog and set DialogResult before returning. A null result (unset) or false
    /// leaves SelectedFolder unchanged.
    /// </summary>
    private void SelectFolder()
    {
        FolderViewModel.ControlViewModel.SelectedItem = SelectedFolder;

        ItemBrowseDialogEventArgs args = new ItemBrowseDialogEventArgs(FolderViewModel);
        OnShowFolderDialogRequested( args );

        if (args.DialogResult == null)
            return;

        if (args.DialogResult == true)
        {
            SelectedFolder = FolderViewModel.ControlViewModel.SelectedItem;
        }
    }

    private void SetCanPublish()
    {
        CanPublish = !string.IsNullOrWhiteSpace( Name ) && !HasConditionError;
    }

    /// <summary>
    /// Disables publishing while it works, so the command cannot run twice. The flow ends in one of
    /// three ways: it closes at once (no name clash, or the clash is accepted without replacing),
    /// it waits for the cached download (replacement), or it stays open with its state restored
    /// (the replace prompt is declined).
    /// </summary>
    private async Task Accept()
    {
        if ( !CanPublish )
        {
            OnError( FieldEventArgs.Create( "Name and description are required." ) );
            return;
        }

        try
        {
            CanPublish = false;
            StatusMessage = "Please wait...";
            string folderId = SelectedFolder?.ItemId;
            // Without a chosen folder, the root folder ID is looked up and wrapped in a root
            // FolderViewModel. It goes straight into the backing field, so the displayed name
            // stays unchanged.
            if (folderId == null)
            {
                folderId = await GetRootFolderId();
                _selectedFolder = new ContentLibrary.FolderViewModel( new FolderResponse { FolderId = folderId, IsRoot = true }, true, null );
                _resetFolder = true;
            }

            // Asks for up to 10000 app items in one page, newest first.
            ItemsResponse itemsResponse = await Client.GetItemsAsync(
                new ItemsRequest
                {
                    ParentFolderId = folderId,
                    ItemSubTypes = [ ItemSubType.App ],
                    PageSize = 10000, // all apps
                    SortAscending = false,
                    SortFieldName = "last_modified"
                }, System.Threading.CancellationToken.None );

            // The dialog may have been cancelled while the request was in flight; in that case
            // nothing more happens.
            if (_isClosing)
                return;

            bool doClose = true;
            if ( itemsResponse.TotalCount > 0 )
            {
                // Matches on the item name without its extension, ignoring case; for example, Name
                // "clock" matches an item named "Clock.zip".
                ItemResponse existingApp =
                    itemsResponse.Items.FirstOrDefault(
                        i => Name.Equals( System.IO.Path.GetFileNameWithoutExtension( i.Name ),
                            StringComparison.InvariantCultureIgnoreCase ) );

                if ( existingApp != null )
                {
                    PublishCloudAppEventArgs args = new PublishCloudAppEventArgs(this);
                    OnShowReplaceDialogRequested(args);

                    // A true result with Replace left false keeps doClose true, so the dialog
                    // closes and publishes alongside the existing app.
                    if (args.DialogResult == true)
                    {
                        if (Replace)
                        {
                            doClose = false;
                            ReplaceId = existingApp.ItemId;

                            string downloadPath =
                                ItemBrowseViewModel.GetDownloadPath( Client.BaseUrlString, itemsResponse ) +
                                existingApp.Links?.Download?.Path;

                            bool isRetrieved = false;
                            // This view model is passed as the cache listener. If isRetrieved
                            // comes back true, the content is already at hand and the completion
                            // handler is called directly. Otherwise, closing waits for
                            // CachedDocumentChanged or CachedDocumentError.
                            CachedDocument cachedContent = 
                                Signage.Settings.DownloadService.RequestCachedDocument(
                                    new DynamicUrl( downloadPath ), Context, StrategyInfo.App ).Retrieve( this, out isRetrieved );

                            if (isRetrieved)
                                CachedDocumentChanged( cachedContent, null );
                        }
                    }
                    else
                    {
                        // The prompt was declined or dismissed: the dialog stays open, the status
                        // text is cleared, any synthetic root folder is dropped, and CanPublish is
                        // recomputed.
                        doClose = false;
                        StatusMessage = null;
                        if (_resetFolder)
                        {
                            _selectedFolder = null;
                            _resetFolder = false;
                        }

                        SetCanPublish();
                    }
                }
            }

            if (doClose)
            {
                Close();
            }
        }
        catch ( Exception ex )
        {
            OnError( ex );
        }
    }

    /// <summary>
    /// Fetches every folder and returns the first one flagged as root. If none is flagged, it
    /// throws, and Accept's catch turns that into a logged error.
    /// </summary>
    private async Task<string> GetRootFolderId()
    {
        FoldersResponse response = await Client.GetFoldersAsync(System.Threading.CancellationToken.None);
        FolderResponse rootFolder = response.Folders.FirstOrDefault(f => f.IsRoot);
        if ( rootFolder == null )
        {
            throw new InvalidOperationException("Top-level cloud folder was not found.");
        }

        return rootFolder.FolderId;
    }

    public void CachedDocumentChanging( CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result ) { }

    /// <summary>
    /// Runs once the existing app's content is cached. Its manifest version must be a plain
    /// integer: "4" becomes "5", while something like "1.2" fails to parse, is logged, and yields
    /// "1".
    /// </summary>
    public void CachedDocumentChanged( CachedDocument doc, object content )
    {
        if (_isClosing)
            return;

        AppStrategy strategy = (AppStrategy)doc.Strategy;

        if ( !int.TryParse( strategy.AppManifest.Version, out int version ) )
        {
            Logger.Warn($"Could not parse version \"{strategy.AppManifest.Version}\" from app \"{strategy.AppManifest.Name}\". Resetting back to 1.");
            version = 0;
        }

        Version = ( version + 1 ).ToString();
        Close();
    }

    /// <summary>
    /// Download failures after closing are ignored; otherwise they go through the resetting error
    /// path.
    /// </summary>
    public void CachedDocumentError( CachedDocument doc, Exception error )
    {
        if (_isClosing)
            return;

        OnError( error );
    }

    /// <summary>
    /// Closing with true signals a confirmed publish; Cancel uses false.
    /// </summary>
    private void Close()
    {
        Cleanup();
        OnCloseRequested( FieldEventArgs.Create( true ) );
    }

    /// <summary>
    /// Undoes everything Accept may have set (version, replace choice, replace ID, status,
    /// synthetic folder) so the user can try again. It logs the exception and shows only a generic
    /// message.
    /// </summary>
    private void OnError( Exception ex )
    {
        Version = "1";
        Replace = false;
        ReplaceId = null;
        StatusMessage = null;
        if (_resetFolder)
        {
            _selectedFolder = null;
            _resetFolder = false;
        }

        SetCanPublish();
        Logger.Error( "Error retrieving existing apps.", ex );

        OnError( FieldEventArgs.Create( "Unexpected error. See log for details." ) );
    }

    private void Cancel()
    {
        Cleanup();
        OnCloseRequested( FieldEventArgs.Create( false ) );
    }

    /// <summary>
    /// Copies the entered fields onto the target; both overloads are meant to be read after the
    /// dialog has closed with true.
    /// </summary>
    public void Write( Machine machine )
    {
        machine.Name = Name;
        machine.Description = Description;
        machine.ConditionText = ConditionText;
    }

    public void Write( SignAppManifest manifest )
    {
        // The manifest ID comes from the player context's channel, not from the replaced item; the
        // condition is converted from ConditionText by AppUtil.
        manifest.Id = Context.Channel.UniqueId;
        manifest.Name = Name;
        manifest.Version = Version;
        manifest.Description = Description;
        manifest.Condition = AppUtil.GetCondition( ConditionText );
    }
}
