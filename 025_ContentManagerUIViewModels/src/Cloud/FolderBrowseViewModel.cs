/*
 * Builds and holds a folder tree from one flat folder list fetched through IFetchFoldersClient,
 * and tracks a single selected folder. A semaphore serializes LoadAsync callers, and once Items is
 * non-empty later calls return at once without fetching. Loading finds the root folder, attaches
 * each folder under its parent by ParentFolderId recursively, and indexes every node by ItemId in
 * FolderCache so SelectRootItem and the initial selection can look folders up. Errors come back as
 * a message string, with null meaning success or cancellation, and a missing root also raises
 * Error.
 */
using ContentManager.Util;
using ZALVATRO.CloudClient;
using ZalvaTro.UtilWpf.ViewModels;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Cloud;
public class FolderBrowseViewModel : MvvmViewModelBase, IDisposable
{
    /// <summary>
    /// Single-entry gate around LoadAsync; Dispose disposes it, which is why Release tolerates
    /// ObjectDisposedException.
    /// </summary>
    private readonly SemaphoreSlim _lockLoad = new (1, 1);
    /// <summary>
    /// Folder to select after loading, used only if it appears in the built tree.
    /// </summary>
    private readonly string _initialItemId;
    /// <summary>
    /// Name given to the root when the service returns it with a blank name.
    /// </summary>
    private readonly string _rootFolderName;
    private FolderViewModel _selectedItem;
    private bool _isDisposed = false;
    private bool _isVisible = true;

    public FolderBrowseViewModel(IFetchFoldersClient client, string itemId, string rootFolderName = null)
    {
        Client = client;
        Items = [];
        FolderCache = new Dictionary<string, FolderViewModel>();
        _initialItemId = itemId;
        _rootFolderName = rootFolderName;
    }

    private IFetchFoldersClient Client { get; set; }
    /// <summary>
    /// A dictionary with Key = ItemId and Value = FolderViewModel.
    /// </summary>
    private IDictionary<string, FolderViewModel> FolderCache { get; }

    /// <summary>
    /// The id of the folder that was loaded at the very top of the tree. 
    /// </summary>
    public string RootFolderId { get; private set; }

    public event EventHandler SelectedItemChanged;
    protected virtual void OnSelectedItemChanged()
    {
        SelectedItemChanged?.Invoke(this, EventArgs.Empty);
    }

    public event EventHandler<FieldEventArgs<string>> Error;
    protected virtual void OnError(FieldEventArgs<string> e)
    {
        Error?.Invoke(this, e);
    }

    /// <summary>
    /// The root list of folders.
    /// </summary>
    public ObservableCollection<FolderViewModel> Items { get; }

    /// <summary>
    /// The currently selected folder.
    /// </summary>
    public FolderViewModel SelectedItem
    {
        get { return _selectedItem; }
        // Keeps IsSelected in step: the old folder is deselected, the new one selected and its
        // direct parent expanded. Assigning the current folder raises nothing; assigning null
        // deselects and still raises SelectedItemChanged.
        set
        {
            if (_selectedItem != value)
            {
                if (_selectedItem != null)
                {
                    _selectedItem.IsSelected = false;
                }

                _selectedItem = value;

                if (_selectedItem is not null)
                {
                    _selectedItem.IsSelected = true;
                    if(_selectedItem.Parent is not null)
                    {
                        _selectedItem.Parent.IsExpanded = true;
                    }
                }
                OnSelectedItemChanged();
            }
        }
    }

    /// <summary>
    /// IsVisible is set from the parent view model. The intent is to have
    /// the view bind to this property to show/hide the folder browser when
    /// filtering with labels.
    /// </summary>
    public bool IsVisible
    {
        get => _isVisible;
        set => SetProperty(ref _isVisible, value);
    }


    /// <summary>
    /// Load folders.
    /// </summary>
    /// <param name="cancelToken"></param>
    /// <returns></returns>
    public async Task<string> LoadAsync(CancellationToken cancelToken)
    {
        string errorMessage = null;
        bool locked = false;
        try
        {
            // WaitAsync can throw on cancellation before locked becomes true, so finally never
            // releases a slot that was not taken.
            await _lockLoad.WaitAsync(cancelToken);
            locked = true;

            if (Items.Count > 0)
            {
                return errorMessage;
            }
            var folderListResult = await Client.GetFolders(cancelToken);
            // A null list returns null with the tree still empty, so a later call fetches again.
            if (folderListResult == null)
            {
                return errorMessage;
            }
            // Only the first IsRoot folder is used; folders not reachable from it through
            // ParentFolderId are not added.
            var root = folderListResult.FirstOrDefault(f => f.IsRoot);
            if (root == null)
            {
                errorMessage = "Top-level cloud folder was not found.";
                OnError(FieldEventArgs.Create(errorMessage));
                return errorMessage;
            }

            if (string.IsNullOrWhiteSpace(root.Name))
            {
                // Written back onto the response object because the node reads its Name from it.
                root.Name = _rootFolderName;
            }
            RootFolderId = root.FolderId;
            var folder = new FolderViewModel(root, null) { IsExpanded = true };
            PopulateFolderCache(folder, folderListResult);
            Items.Add(folder);

            // Selecting here raises SelectedItemChanged for any subscriber already attached.
            if (!string.IsNullOrWhiteSpace(_initialItemId) && FolderCache.TryGetValue(_initialItemId, out var initialItem))
            {
                SelectedItem = initialItem;
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation returns null, the same as success, and only logs at debug level.
            LogDebug("Loading cloud folders was canceled.");
        }
        catch (ObjectDisposedException)
        {
            LogDebug("Loading cloud folders was canceled.");
        }
        catch (BasicHttpResponseException ex)
        {
            // HTTP failures are mapped to a user-facing message, which is also returned.
            errorMessage = HandleHttpResponseException(ex, "Error loading folders.");
        }
        catch (Exception ex)
        {
            errorMessage = "Error loading folders.";
            Logging.Logger.Error(errorMessage, ex);
        }
        finally
        {
            Release(locked, _lockLoad);
        }
        return errorMessage;
    }

    /// <summary>
    /// Set the folder as expanded.
    /// </summary>
    /// <param name="folder"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void Expand(FolderViewModel folder)
    {
        if (folder == null)
        {
            throw new ArgumentNullException(nameof(folder));
        }
        folder.IsExpanded = true;
    }
    /// <summary>
    /// Set the folder as collapsed.
    /// </summary>
    /// <param name="folder"></param>
    /// <exception cref="ArgumentNullException"></exception>
    public static void Collapse(FolderViewModel folder)
    {
        if (folder == null)
        {
            throw new ArgumentNullException(nameof(folder));
        }
        folder.IsExpanded = false;
    }

    public void SelectRootItem()
    {
        if(!string.IsNullOrWhiteSpace(RootFolderId) && FolderCache.TryGetValue(RootFolderId, out var rootFolder))
        {
            SelectedItem = rootFolder;
        }
    }

    private static void LogDebug(string message)
    {
        if (Logging.IsDebugEnabled)
        {
            Logging.Logger.Debug(message);
        }
    }

    /// <summary>
    /// Depth-first: registers the folder, then scans the whole response for its children, so work
    /// grows with folder count times list length. Example: root R, A with parent R and B with
    /// parent A give the chain R, A, B and cache entries for all three. A repeated ItemId
    /// overwrites the earlier cache entry.
    /// </summary>
    private void PopulateFolderCache(FolderViewModel folder, IEnumerable<FolderDataResponse> response)
    {
        FolderCache[folder.ItemId] = folder;
        var childItems = response.Where(f => string.Equals(f.ParentFolderId, folder.ItemId));
        foreach (var item in childItems)
        {
            var childFolder = new FolderViewModel(item, folder);
            folder.Items.Add(childFolder);
            PopulateFolderCache(childFolder, response);
        }
    }

    private string HandleHttpResponseException(BasicHttpResponseException ex, string message)
    {
        // Only 403 and 404 get specific messages; any other status keeps the caller's message.
        if (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            message = "You don't have access to this folder";
        }
        else if (ex.StatusCode == HttpStatusCode.NotFound)
        {
            message = "The folder no longer exists";
        }
        Logging.Logger.Error(message, ex);
        return message;
    }

    private static void Release(bool locked, SemaphoreSlim semaphore)
    {
        if (locked)
        {
            try
            {
                semaphore.Release();
            }
            catch (ObjectDisposedException) { }
        }
    }

    /// <summary>
    /// Dispose of this instance.
    /// </summary>
    /// <param name="disposing"></param>
    protected virtual void Dispose(bool disposing)
    {
        if (!_isDisposed)
        {
            if (disposing)
            {
                _lockLoad.Dispose();
            }

            _isDisposed = true;
        }
    }

    public void Dispose()
    {
        // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
