/*
 * Presents a cloud content library as a lazily loaded tree of folder and item view models for
 * browsing and picking one entry. LoadAsync fetches the whole folder list once. It builds a cached
 * folder tree for lookups and puts a separate root view model into Items. ExpandAsync then pages
 * in a folder's children from the server the first time it is expanded. SelectItemAsync, called
 * directly or with metadata parsed from a download URL, finds the item's parent folder through the
 * caches, expands the displayed tree from the root down to it and selects the match. Each async
 * operation takes one of three single-slot semaphores and a registered cancel source that Cleanup
 * cancels, and failures are logged and reported through the Error event.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using ContentManager.UI.Shared.Settings;
using ContentManager.Util;
using ZALVATRO.CloudClient.ContentLibrary;
using ZalvaTro.UtilWpf.ViewModels;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary
{
    public class ItemBrowseViewModel : MvvmViewModelBase, IDisposable
    {
        /// <summary>
        /// Page size for each GetItemsAsync request; LoadItemsAsync keeps asking for pages of this
        /// size until the response's total count is covered.
        /// </summary>
        private const int BatchSize = 50;
        /// <summary>
        /// Single-slot gates: _lockLoad serializes the initial folder load, _lockFolder serializes
        /// all folder expansions across every folder, and _lockObject serializes parent-folder
        /// lookups together with ParentFolderCache updates.
        /// </summary>
        private readonly SemaphoreSlim _lockLoad = new SemaphoreSlim(1,1);
        private readonly SemaphoreSlim _lockFolder = new SemaphoreSlim(1, 1);
        private readonly SemaphoreSlim _lockObject = new SemaphoreSlim(1, 1);

        private ItemViewModelBase _selectedItem;

        public ItemBrowseViewModel(bool showOnlyFolders, CloudAccessSettings settings)
            : this(showOnlyFolders, ContentLibraryClientFactory.CreateContentLibraryClient(settings.BaseUrl, settings.TokenContainer, settings.CompanyId))
        {
        }

        public ItemBrowseViewModel(bool showOnlyFolders, IContentLibraryClient client)
        {
            Client = client;
            CancelTokenSources = new List<CancellationTokenSource>();
            Items = new ObservableCollection<ItemViewModelBase>();
            ShowOnlyFolders = showOnlyFolders;
            ContentTypes = new List<ItemSubType>();
            FolderCache = new Dictionary<string, FolderViewModel>();
            ParentFolderCache = new Dictionary<string, string>();
        }

        private IContentLibraryClient Client { get; set; }

        /// <summary>
        /// Holds one source per running operation so Cleanup can cancel all of them; each operation
        /// removes its own entry again in Release.
        /// </summary>
        private IList<CancellationTokenSource> CancelTokenSources { get; }

        public ObservableCollection<ItemViewModelBase> Items { get; }

        private bool ShowOnlyFolders { get; set; }

        public List<ItemSubType> ContentTypes { get; }

        /// <summary>
        /// Maps folder ids to the tree built by PopulateFolderCache from the folder list, which is
        /// separate from the view models shown in Items.
        /// </summary>
        private IDictionary<string, FolderViewModel> FolderCache { get; }

        /// <summary>
        /// Maps non-folder item ids to their parent folder id; the stored value can be null when
        /// the item type had no lookup.
        /// </summary>
        private IDictionary<string, string> ParentFolderCache { get; }

        /// <summary>
        /// Raised with a user-facing message when an operation fails; cancellations are only logged
        /// and never raise it.
        /// </summary>
        public event EventHandler<FieldEventArgs<string>> Error;
        protected virtual void OnError(FieldEventArgs<string> e)
        {
            Error?.Invoke(this, e);
        }

        public event EventHandler SelectedItemChanged;
        protected virtual void OnSelectedItemChanged()
        {
            SelectedItemChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// In folder-only mode a valid selection must be a FolderViewModel, otherwise an
        /// ItemViewModel; a null selection or one with a blank ItemId is never valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (SelectedItem != null && SelectedItem.IsValid)
                {
                    if (ShowOnlyFolders && SelectedItem is FolderViewModel)
                    {
                        return true;
                    }
                    if(!ShowOnlyFolders && SelectedItem is ItemViewModel)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        public ItemViewModelBase SelectedItem
        {
            get { return _selectedItem; }
            // Moves the IsSelected flag from the previous item to the new one, clearing the old
            // one first, and raises SelectedItemChanged only when the value actually changes.
            set
            {
                if (_selectedItem != value)
                {
                    if(_selectedItem != null)
                    {
                        _selectedItem.IsSelected = false;
                    }

                    _selectedItem = value;

                    if (_selectedItem != null)
                    {
                        _selectedItem.IsSelected = true;
                    }

                    OnSelectedItemChanged();
                }
            }
        }

        /// <summary>
        /// Loads the folder tree at most once: a caller that waited on the lock finds Items filled
        /// and returns. A null response or a missing root leaves Items empty, so a later call tries
        /// again.
        /// </summary>
        public async Task LoadAsync()
        {
            var cancelTokenSource = NewCancelTokenSource();
            // Records whether WaitAsync succeeded, so Release never releases a semaphore this call
            // did not take, for example when the wait was canceled.
            var locked = false;
            try
            {
                await _lockLoad.WaitAsync(cancelTokenSource.Token);
                locked = true;

                if (Items.Count > 0)
                {
                    return;
                }

                var response = await Client.GetFoldersAsync(cancelTokenSource.Token);
                if (response == null)
                {
                    return;
                }

                var rootFolder = response.Folders.FirstOrDefault(f => f.IsRoot);
                if (rootFolder == null)
                {
                    OnError(FieldEventArgs.Create("Top-level cloud folder was not found."));
                    return;
                }

                PopulateFolderCache(new FolderViewModel(rootFolder, false, null), response);

                // The displayed root is a second instance, separate from the cached root, and
                // starts expanded; SelectItemAsync matches the two through Equals on ItemId.
                var folder = new FolderViewModel(rootFolder, true, null) { IsExpanded = true };
                Items.Add(folder);
            }
            catch (OperationCanceledException)
            {
                LogDebug("Loading cloud folders was canceled.");
            }
            catch (ObjectDisposedException)
            {
                // Reached when a semaphore or cancel source was disposed by Dispose or Cleanup
                // while the load was running, so it is treated like a cancellation.
                LogDebug("Loading cloud folders was canceled.");
            }
            catch (BasicHttpResponseException ex)
            {
                HandleHttpResponseException(ex, "Error loading folders.");
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error loading folders.", ex);
                OnError(FieldEventArgs.Create("Error loading folders."));
            }
            finally
            {
                // Runs on every path, including the early returns, so the lock is freed and the
                // cancel source is unregistered and disposed.
                Release(locked, _lockLoad, cancelTokenSource);
            }
        }

        

        /// <summary>
        /// IsExpanded is set before the lock is taken, so it stays set even if loading is canceled
        /// or fails; children are fetched only while IsLoaded is unset.
        /// </summary>
        public async Task ExpandAsync(FolderViewModel folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }
            folder.IsExpanded = true;

            var cancelTokenSource = NewCancelTokenSource();
            var locked = false;
            try
            {
                await _lockFolder.WaitAsync(cancelTokenSource.Token);
                locked = true;

                // Checked after acquiring the lock, so an expansion that queued behind a load of
                // the same folder does not fetch it again.
                if (folder.IsLoaded)
                {
                    return;
                }

                await LoadItemsAsync(folder, cancelTokenSource.Token);
            }
            catch (OperationCanceledException)
            {
                LogDebug($"Loading cloud folder {folder} was canceled.");
            }
            catch (ObjectDisposedException)
            {
                LogDebug($"Loading cloud folder {folder} was canceled.");
            }
            catch (BasicHttpResponseException ex)
            {
                HandleHttpResponseException(ex, "Error loading folder \"" + folder.Name + "\".");
            }
            catch (Exception ex)
            {
                var message = "Error loading folder \"" + folder.Name + "\".";
                Logging.Logger.Error(message, ex);
                OnError(FieldEventArgs.Create(message));
            }
            finally
            {
                Release(locked, _lockFolder, cancelTokenSource);
            }
        }

        /// <summary>
        /// Clears IsExpanded only; ExpandAsync checks IsLoaded, which this method does not reset.
        /// </summary>
        public void Collapse(FolderViewModel folder)
        {
            if (folder == null)
            {
                throw new ArgumentNullException("folder");
            }
            folder.IsExpanded = false;
        }

        /// <summary>
        /// Looks the id up in the cached tree built by LoadAsync, not in the displayed tree;
        /// returns null for unknown ids or when the load failed.
        /// </summary>
        public async Task<FolderViewModel> GetFolderAsync(string folderId)
        {
            await LoadAsync();

            FolderViewModel folder;
            if(FolderCache.TryGetValue(folderId, out folder))
            {
                return folder;
            }
            return null;
        }

        public async Task<ItemViewModelBase> SelectItemAsync(ItemMetadata metadata)
        {
            if (metadata == null)
            {
                throw new ArgumentNullException("metadata");
            }

            if (metadata.IsValid == false)
            {
                return null;
            }

            await LoadAsync();

            try
            {
                // For a folder this is the folder itself; for other items it is the containing
                // folder. Both come from the cached tree.
                var parentFolder = await GetParentFolderAsync(metadata);
                if (parentFolder == null)
                {
                    return null;
                }

                // Builds the ancestor chain root first; for example, an item in /A/B gives [root,
                // A, B].
                var folderBranch = new List<ItemViewModelBase>() { parentFolder };

                var parent = parentFolder.Parent;
                while (parent != null)
                {
                    folderBranch.Insert(0, parent);
                    parent = parent.Parent;
                }

                // Walks that chain through the displayed tree, matching each cached folder by
                // Equals and expanding it so its children load. For an item in /A/B this expands
                // root, A and B and leaves items as B's children. When the target is itself a
                // folder, the walk stops on it without expanding it, so items is still its
                // parent's list, where the final search finds it.
                FolderViewModel foundFolder = null;
                var items = Items.AsEnumerable();
                foreach (var folder in folderBranch)
                {
                    foundFolder = items.FirstOrDefault(i => i.Equals(folder)) as FolderViewModel;
                    if (foundFolder == null || string.Equals(foundFolder.ItemId, metadata.ItemId))
                    {
                        break;
                    }

                    await ExpandAsync(foundFolder);
                    items = foundFolder.Items;
                }

                if (foundFolder == null)
                {
                    return null;
                }

                if (!string.Equals(foundFolder.ItemId, metadata.ItemId))
                {
                    await ExpandAsync(foundFolder);
                }

                ItemViewModelBase item;
                // A table is shown as three entries with the same ItemId, one per format, and
                // Equals treats them as equal, so the format must match as well.
                if (metadata.ItemType == ItemType.Table)
                {
                    item = items.FirstOrDefault(i => string.Equals(i.ItemId, metadata.ItemId) && i.TableFormat == metadata.TableFormat);
                }
                else
                {
                    item = items.FirstOrDefault(i => string.Equals(i.ItemId, metadata.ItemId));
                }
                   
                // When no entry matches, the selection is cleared to null.
                SelectedItem = item;
                return item;
            }
            catch (OperationCanceledException)
            {
                LogDebug("Selecting item with ID " + metadata.ItemId + " was canceled.");
            }
            catch (ObjectDisposedException)
            {
                LogDebug("Selecting item with ID " + metadata.ItemId + " was canceled.");
            }
            catch (BasicHttpResponseException ex)
            {
                // HTTP errors while selecting are only logged at debug level and do not raise
                // Error, unlike in LoadAsync and ExpandAsync.
                LogDebug($"Error selecting item with ID {metadata.ItemId}: {ex}.");
            }
            catch (Exception ex)
            {
                Logging.Logger.Error("Error selecting item. (" + metadata.ItemId + ")", ex);
                OnError(FieldEventArgs.Create("Error selecting item."));
            }
            // Reached only after a caught exception; callers get null, the same as for an item
            // that was not found.
            return null;
        }

        /// <summary>
        /// Only reports whether the client recognizes the URL; the parsed metadata is discarded.
        /// </summary>
        public bool CanParseDownloadUrl(string url)
        {
            ItemMetadata metadata;
            return Client.TryParseDownloadUrl(url, out metadata);
        }

        public async Task<ItemViewModelBase> SelectItemFromUrlAsync(string url)
        {
            ItemMetadata metadata;
            if (Client.TryParseDownloadUrl(url, out metadata))
            {
                return await SelectItemAsync(metadata);
            }
            return null;
        }

        /// <summary>
        /// Builds the tree recursively from the flat folder list by ParentFolderId and registers
        /// every folder reachable from the root in FolderCache. For example, folder A with parent
        /// root and folder B with parent A give root → A → B. Folders not reachable from the root
        /// are left out.
        /// </summary>
        private void PopulateFolderCache(FolderViewModel folder, FoldersResponse response)
        {
            FolderCache[folder.ItemId] = folder;
            foreach (var subFolder in response.Folders.Where(f => string.Equals(f.ParentFolderId, folder.ItemId)))
            {
                var folderViewModel = new FolderViewModel(subFolder, false, folder);
                folder.Items.Add(folderViewModel);
                PopulateFolderCache(folderViewModel, response);
            }
        }

        private async Task LoadItemsAsync(FolderViewModel folder, CancellationToken cancelToken)
        {
            // Always sorted by name and starting at the first page; later pages are requested by
            // moving StartIndex.
            var request = new ItemsRequest()
            {
                ParentFolderId = folder.ItemId
                , StartIndex = 0
                , PageSize = BatchSize
                , SortFieldName = "name"
            };

            if (ShowOnlyFolders)
            {
                request.ItemTypes = new List<ItemType>() { ItemType.Folder };
            }

            // When content types are set, the folder subtype is added to the filter so subfolders
            // are still returned; ToList makes a copy, so ContentTypes itself is not changed.
            if (ContentTypes.Count > 0)
            {
                request.ItemSubTypes = ContentTypes.ToList();
                if (!request.ItemSubTypes.Contains(ItemSubType.Folder))
                {
                    request.ItemSubTypes.Add(ItemSubType.Folder);
                }
            }

            ItemsResponse response;
            do
            {
                response = await Client.GetItemsAsync(request, cancelToken);
                // A null page ends loading without setting IsLoaded. Children received so far
                // stay, and the next ExpandAsync loads the folder again.
                if (response == null)
                {
                    return;
                }

                // Old children are cleared only when the first page arrives, so a reload replaces
                // them while later pages append.
                if (request.StartIndex == 0)
                {
                    folder.Items.Clear();
                }
                // The prefix comes from each page's library link and is passed to every view model
                // created from that page.
                var downloadPathPrefix = GetDownloadPath(response);

                foreach (var itemResponse in response.Items)
                {
                    var items = ItemViewModelBase.Create(itemResponse, downloadPathPrefix, folder);
                    folder.Items.AddRange(items);
                }

                // Example: with TotalCount 120, pages start at 0, 50 and 100, and the loop stops
                // once StartIndex reaches 150.
                request.StartIndex += request.PageSize;
            }
            while (request.StartIndex < response.TotalCount);

            folder.IsLoaded = true;
        }

        /// <summary>
        /// A folder resolves to itself. Other items are looked up through the client once per id,
        /// by type, and memoized in ParentFolderCache. A null response returns null without
        /// caching, so the next call asks again, while unhandled item types cache null. Exceptions
        /// are not caught here and reach SelectItemAsync.
        /// </summary>
        private async Task<FolderViewModel> GetParentFolderAsync(ItemMetadata metadata)
        {
            string parentFolderId;
            if(metadata.ItemType == ItemType.Folder)
            {
                parentFolderId = metadata.ItemId;
            }
            else
            {
                // lock access to ParentFolderCache since we are calling out to REST API
                var cancelTokenSource = NewCancelTokenSource();
                var locked = false;
                try
                {
                    await _lockObject.WaitAsync(cancelTokenSource.Token);
                    locked = true;

                    if (ParentFolderCache.TryGetValue(metadata.ItemId, out parentFolderId) == false)
                    {
                        string _parentFolderId = null;

                        if (metadata.ItemType == ItemType.DriveItem)
                        {
                            var response = await Client.GetObjectAsync(metadata, cancelTokenSource.Token);
                            if (response == null)
                            {
                                return null;
                            }
                            _parentFolderId = response.ParentFolderId;
                        }
                        else if (metadata.ItemType == ItemType.Table)
                        {
                            var response = await Client.GetTableAsync(metadata.ItemId, cancelTokenSource.Token);
                            if (response == null)
                            {
                                return null;
                            }
                            _parentFolderId = response.ParentFolderId;
                        }
                        else if (metadata.ItemType == ItemType.Playlist)
                        {
                            var response = await Client.GetPlaylistAsync(metadata.ItemId, cancelTokenSource.Token);
                            if (response == null)
                            {
                                return null;
                            }
                            _parentFolderId = response.ParentFolderId;
                        }

                        ParentFolderCache.Add(metadata.ItemId, _parentFolderId);
                        parentFolderId = _parentFolderId;
                    }
                }
                finally
                {
                    Release(locked, _lockObject, cancelTokenSource);
                }
            }

            // The id is mapped onto the cached tree; a parent outside that tree gives null.
            if(parentFolderId != null)
            {
                FolderViewModel folder;
                if (FolderCache.TryGetValue(parentFolderId, out folder))
                {
                    return folder;
                }
            }

            return null;
        }

        private string GetDownloadPath(ItemsResponse response)
        {
            return GetDownloadPath(Client.BaseUrlString, response);
        }

        /// <summary>
        /// Joins the base URL, stripped of trailing slashes, to the response's library link path;
        /// for example, "base/" and "/lib" give "base/lib". Returns null with a warning when the
        /// path is missing or blank.
        /// </summary>
        public static string GetDownloadPath(string baseUrl, ItemsResponse response)
        {
            var path = response.Links?.Library?.Path;
            if (string.IsNullOrWhiteSpace(path))
            {
                Logging.Logger.Warn("Library link path not specified.");
                return null;
            }
            return baseUrl.TrimEnd('/') + path;
        }

        /// <summary>
        /// Releases the semaphore only if this call acquired it, ignoring one already disposed by
        /// Dispose, and always unregisters and disposes the cancel source.
        /// </summary>
        private void Release(bool locked, SemaphoreSlim semaphore, CancellationTokenSource cancelTokenSource)
        {
            if (locked)
            {
                try
                {
                    semaphore.Release();
                }
                catch (ObjectDisposedException)
                {
                }
            }
            Dispose(cancelTokenSource);
        }

        private CancellationTokenSource NewCancelTokenSource()
        {
            var cancelTokenSource = new CancellationTokenSource();
            CancelTokenSources.Add(cancelTokenSource);
            return cancelTokenSource;
        }

        private void Dispose(CancellationTokenSource cancelTokenSource)
        {
            CancelTokenSources.Remove(cancelTokenSource);
            cancelTokenSource.Dispose();
        }

        /// <summary>
        /// Cancels every outstanding operation, which then ends in its cancellation handlers. It
        /// iterates over a copy because Dispose removes entries from the list. Each source is
        /// disposed here and again by the operation's own Release, where Remove finds nothing.
        /// </summary>
        public override void Cleanup()
        {
            foreach (var cancelTokenSource in CancelTokenSources.ToList())
            {
                try
                {
                    cancelTokenSource.Cancel();
                }
                catch(Exception ex)
                {
                    Logging.Logger.Warn("Error cancelling cloud item browser.", ex);
                }
                Dispose(cancelTokenSource);
            }
            base.Cleanup();
        }

        /// <summary>
        /// Disposes only the three semaphores; cancel sources are handled by Cleanup.
        /// </summary>
        public void Dispose()
        {
            _lockLoad.Dispose();
            _lockFolder.Dispose();
            _lockObject.Dispose();
        }

        private static void LogDebug(string message)
        {
            if (Logging.IsDebugEnabled)
            {
                Logging.Logger.Debug(message);
            }
        }

        /// <summary>
        /// Forbidden and NotFound replace the caller's message with fixed texts; other status codes
        /// keep the caller's message.
        /// </summary>
        private void HandleHttpResponseException(BasicHttpResponseException ex, string message)
        {
            if(ex.StatusCode == HttpStatusCode.Forbidden)
            {
                message = "The user has not been authorized to access Cloud Library.";
            }
            else if(ex.StatusCode == HttpStatusCode.NotFound)
            {
                message = "The item no longer exists.";
            }
            Logging.Logger.Error(message, ex);
            OnError(FieldEventArgs.Create(message));
        }
    }
}
