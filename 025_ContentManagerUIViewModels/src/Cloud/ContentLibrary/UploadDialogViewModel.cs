using CommunityToolkit.Mvvm.Input;
using ContentManager.DataModel;
using ContentManager.UI.Shared.Settings;
using ContentManager.Util;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.UtilWpf.ViewModels;
using ZALVATRO.CloudClient.ContentLibrary;
using static Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ContentManager.UI.ViewModels.Cloud.ContentLibrary;

/// <summary>
/// UploadDialog view model class for uploading content to cloud
/// </summary>
public class UploadDialogViewModel : MvvmViewModelBase, IDisposable
{
	private const int MaxConcurrentUploads = 5;

	private DriveResponse? _cachedDrive;

	private int _currentCount;

	private string _message = "Loading...";

	private UploadItemViewModel? _currentItem;

	// for display
	private ItemViewModelBase? _selectedFolder;

	private string? _selectedFolderName;

	// for threads
	private int _progress;

	private IDictionary<Guid, int> _progressCache = new ConcurrentDictionary<Guid, int>();

	private bool _isComplete;

	private bool _canBeStarted;

	private bool _canBeRestarted;

	/// <summary>
	/// Creates the upload dialog view model for the given items
	/// </summary>
	public UploadDialogViewModel(IEnumerable<UploadItemViewModel> items, CloudAccessSettings settings, IPlayerContext context, SftpConnectionProperties? connectionProperties)
	{
		Client = ContentLibraryClientFactory.CreateContentLibraryClient(settings.BaseUrl, settings.TokenContainer, settings.CompanyId);

		Context = context ?? throw new ArgumentNullException(nameof(context));

		ConnectionProperties = connectionProperties;

		FolderViewModel = new ItemBrowseDialogViewModel(true, settings);

		FolderViewModel.ControlViewModel.Error += FolderViewModel_Error;

		Items = new ObservableCollection<UploadItemViewModel>(items);

		// commands

		RetryOneCommand = new RelayCommand<UploadItemViewModel>(RetryOne);

		SelectFolderCommand = new RelayCommand(SelectFolder);

		UploadCommand = new RelayCommand(Upload);

		OkCommand = new RelayCommand(Accept);

		CancelCommand = new RelayCommand(Cancel);
	}

	private IContentLibraryClient Client { get; }

	private CancellationTokenSource? CancelSource { get; set; }

	private IPlayerContext Context { get; }

	private SftpConnectionProperties? ConnectionProperties { get; }

	private ItemBrowseDialogViewModel FolderViewModel { get; }

	/// <summary>
	/// Retries the upload of a single item
	/// </summary>
	public IRelayCommand RetryOneCommand { get; }

	/// <summary>
	/// Opens the target folder selector
	/// </summary>
	public IRelayCommand SelectFolderCommand { get; }

	/// <summary>
	/// Starts the upload
	/// </summary>
	public IRelayCommand UploadCommand { get; }

	/// <summary>
	/// Accepts and closes the view
	/// </summary>
	public IRelayCommand OkCommand { get; }

	/// <summary>
	/// Cancels the upload and closes the view
	/// </summary>
	public IRelayCommand CancelCommand { get; }

	/// <summary>
	/// Event is raised when the view should be closed
	/// </summary>
	public event EventHandler<FieldEventArgs<bool>>? CloseRequested;

	/// <summary>
	/// Raises the CloseRequested event
	/// </summary>
	protected void OnCloseRequested(FieldEventArgs<bool> e)
	{
		CloseRequested?.Invoke(this, e);
	}

	/// <summary>
	/// Event is raised when the view should open folder selector dialog.
	/// </summary>
	public event EventHandler<ItemBrowseDialogEventArgs>? ShowFolderDialogRequested;

	/// <summary>
	/// Raises the ShowFolderDialogRequested event
	/// </summary>
	protected void OnShowFolderDialogRequested(ItemBrowseDialogEventArgs e)
	{
		ShowFolderDialogRequested?.Invoke(this, e);
	}

	/// <summary>
	/// Event is raised when the view should open cancel upload dialog.
	/// </summary>
	public event EventHandler<UploadCancelEventArgs>? ShowCancelDialogRequested;

	/// <summary>
	/// Raises the ShowCancelDialogRequested event
	/// </summary>
	protected void OnShowCancelDialogRequested(UploadCancelEventArgs e)
	{
		ShowCancelDialogRequested?.Invoke(this, e);
	}

	/// <summary>
	/// Event is raised when an error is encountered
	/// </summary>
	public event EventHandler<FieldEventArgs<string>>? Error;

	/// <summary>
	/// Raises the Error event
	/// </summary>
	protected virtual void OnError(FieldEventArgs<string> e)
	{
		Error?.Invoke(this, e);
	}

	private void FolderViewModel_Error(object? sender, FieldEventArgs<string> e)
	{
		OnError(e);
	}

	/// <summary>
	/// Files to be uploaded to cloud
	/// </summary>
	public ObservableCollection<UploadItemViewModel> Items { get; }

	/// <summary>
	/// Selected cloud target folder
	/// </summary>
	public ItemViewModelBase? SelectedFolder
	{
		get { return _selectedFolder; }
		set
		{
			_selectedFolder = value;

			SelectedFolderName = value?.FullName;
		}
	}

	/// <summary>
	/// Selected cloud target folder name for display
	/// </summary>
	public string? SelectedFolderName
	{
		get { return _selectedFolderName; }
		private set
		{
			SetProperty(ref _selectedFolderName, value);
		}
	}

	/// <summary>
	/// Status message for display
	/// </summary>
	public string Message
	{
		get { return _message; }
		set
		{
			SetProperty(ref _message, value);
		}
	}

	/// <summary>
	/// Overall upload progress from 0 to 100
	/// </summary>
	public int Progress
	{
		get { return _progress; }
		set
		{
			SetProperty(ref _progress, value);
		}
	}

	/// <summary>
	/// True when the upload run has completed
	/// </summary>
	public bool IsComplete
	{
		get { return _isComplete; }
		set
		{
			SetProperty(ref _isComplete, value);
		}
	}

	/// <summary>
	/// True when the user may start upload
	/// </summary>
	public bool CanBeStarted
	{
		get { return _canBeStarted; }
		set
		{
			SetProperty(ref _canBeStarted, value);
		}
	}

	/// <summary>
	/// True when the user may restart upload
	/// </summary>
	public bool CanBeRestarted
	{
		get { return _canBeRestarted; }
		set
		{
			SetProperty(ref _canBeRestarted, value);
		}
	}

	/// <summary>
	/// Load the view
	/// </summary>
	public async Task LoadAsync()
	{
		CancelSource = new CancellationTokenSource();

		try
		{
			_cachedDrive = await Client.GetDriveAsync(CancelSource.Token);

			// Preselects the folder from the connection path only for cloud connections that have
			// a path.
			if (ConnectionProperties != null && ConnectionProperties.Protocol == Protocol.Cloud && !string.IsNullOrWhiteSpace(ConnectionProperties.Path))
			{
				var itemViewModel = await FolderViewModel.ControlViewModel.SelectItemAsync(new ItemMetadata { ItemType = ItemType.Folder, ItemId = ConnectionProperties.Path });

				SelectedFolder = itemViewModel;
            }

            Message = "Choose a path and upload";

			CanBeStarted = Items.Any(i => i.CanBeStarted);
		}
		catch (OperationCanceledException)
		{
		}
		catch (Exception ex)
		{
			string? message;

			// A forbidden response gets a dedicated message and is not logged; other errors are
			// logged as warnings.
			if (ex is BasicHttpResponseException httpEx && httpEx.StatusCode == HttpStatusCode.Forbidden)
			{
				message = "The user has not been authorized to access Cloud Library.";
			}
			else
			{
				message = "Error loading for upload.";

				Logger.Warn(message, ex);
			}

			OnError(FieldEventArgs.Create(message));
		}
		finally
		{
			// The source is disposed and cleared so Cancel no longer cancels a finished load.
			CancelSource.Dispose();

			CancelSource = null;
		}
	}

	private void RetryOne(UploadItemViewModel item)
	{
		// Stored so UploadAsync sends only this item.
		_currentItem = item;

		_currentItem.Reset();

		Upload();
	}

	private void SelectFolder()
	{
		FolderViewModel.ControlViewModel.SelectedItem = SelectedFolder;

		ItemBrowseDialogEventArgs e = new(FolderViewModel);

		OnShowFolderDialogRequested(e);

		// The chosen folder is taken only when the dialog returns true; cancel or no result keeps
		// the previous one.
		if (e.DialogResult.HasValue && e.DialogResult.Value)
		{
			SelectedFolder = FolderViewModel.ControlViewModel.SelectedItem;
		}
	}

	private void Upload()
	{
		IsComplete = false;

		CanBeStarted = false;

		// Reflects items already marked restartable before the run starts; failures in the run set
		// it again.
		CanBeRestarted = Items.Any(i => i.CanBeRestarted);

		Message = "Upload in progress";

		Progress = 0;

		// Cleared so the average covers only items of this run, not earlier ones.
		_progressCache.Clear();

		// Runs off the calling thread so the dialog stays responsive while items transfer.
		Task.Run(UploadAsync);
	}

	private async Task UploadAsync()
	{
		IEnumerable<UploadItemViewModel> works;

		// A set _currentItem means a single retry from RetryOne; otherwise every item that can
		// still be started is sent.
		if (_currentItem != null)
		{
			works = new List<UploadItemViewModel> { _currentItem };
		}
		else
		{
			works = Items.Where(i => i.CanBeStarted).ToList();
		}

		_currentCount = works.Count();

		CancelSource = new();

		var semaphore = new SemaphoreSlim(MaxConcurrentUploads);

		var tasks = new List<Task>(_currentCount);

		var downloaders = new List<DynamicUrlDownloader>(_currentCount);

		foreach (var item in works)
		{
			item.Reset();

			var downloader = new DynamicUrlDownloader(item.Content.DynamicUrl, Context, Signage.Settings.DownloadService);

			downloaders.Add(downloader);

			var task = Task.Run(async () =>
			{
				// At most MaxConcurrentUploads items download and upload at once; all tasks are
				// created up front and wait here for a slot.
				await semaphore.WaitAsync();

				try
				{
					var result = await downloader.ExecuteAsync(new Progress<DynamicUrlDownloaderProgressEventArgs>(x =>
					{
						// The download phase fills the first half of an item's bar: 80% downloaded
						// shows as 40.
						UpdateProgress(item, x.PercentComplete / 2);
					}), CancelSource.Token);

					UpdateProgress(item, 50);

					// get content

					var path = result.LocalFileName() ?? item.Content.DynamicUrl.ToUrlString(Context);

					var extension = Path.GetExtension(path);

					if (string.IsNullOrWhiteSpace(extension))
					{
						extension = ContentManager.Util.MimeType.Extension(result.MimeType).FirstOrDefault();
					}

					// Zip content is always given the "imgseq" extension, overriding any extension
					// from the path or MIME type.
					if ("application/zip".Equals(result.MimeType, StringComparison.InvariantCultureIgnoreCase))
					{
						extension = "imgseq";
					}

					if (string.IsNullOrWhiteSpace(extension))
					{
						throw new InvalidOperationException("Invalid file extension");
					}

					var filename = $"{item.Content.Name}.{extension.TrimStart('.')}";

					// Only file or stream results can be uploaded; a result with a reader is
					// rejected before any upload is attempted.
					if (result.Reader != null)
					{
						throw new NotSupportedException("SQL database connections are not supported");
					}

					if (result.Stream != null)
					{
						result.Stream.Close();
					}

					// The upload reads from the downloaded temp file when there is one, otherwise
					// from the resolved URL.
					path = result.TempPath ?? item.Content.DynamicUrl.ToUrlString(Context);

					var request = new UploadRequest(filename, null, path, item.Content.Description, SelectedFolder?.ItemId)
					{
						Drive = _cachedDrive
					};

					var uploadResult = await Client.UploadFileAsync(request, new Progress<int>((x) =>
					{
						// The upload phase fills the second half: 60% uploaded shows as 30 + 50 =
						// 80.
						UpdateProgress(item, x / 2 + 50);
					}), CancelSource.Token);

					item.Url = uploadResult.Url;

					item.ObjectId = uploadResult.ObjectId;
				}
				catch (OperationCanceledException)
				{
					item.ErrorMessage = "Canceled";
				}
				catch (Exception ex)
				{
					// A forbidden response is final for the item; any other failure marks the item
					// and the dialog as restartable.
					if (ex is BasicHttpResponseException httpEx && httpEx.StatusCode == HttpStatusCode.Forbidden)
					{
						item.ErrorMessage = "Unauthorized";
					}
					else
					{
						CanBeRestarted = true;

						item.CanBeRestarted = true;

						Logger.Error($"Error uploading content \"{item.Content.Name}\".", ex);
					}
				}
				finally
				{
					// final progress update in case of early termination/failure

					UpdateProgress(item, 100);

					// Released in finally so a failed or canceled item never keeps a slot that
					// others wait for.
					semaphore.Release();
				}
			});

			tasks.Add(task);
		}

		await Task.WhenAll(tasks);

		// Cleared after the run so the next Upload sends all startable items instead of repeating
		// the retry.
		_currentItem = null;

		CancelSource.Dispose();

		CancelSource = null;

		downloaders.ForEach(d =>
		{
			d.Dispose();
		});

		semaphore.Dispose();

		Message = "Upload complete";

		Progress = 100;

		IsComplete = true;

		CanBeStarted = Items.Any(i => i.CanBeStarted);
	}

	private void UpdateProgress(UploadItemViewModel item, int progress)
	{
		item.Progress = progress;

		_progressCache[item.Content.UniqueId] = progress;

		// Overall progress is the mean of the per-item values, e.g. three items at 100, 50 and 0
		// give 150 / 3 = 50. Divides by the count of this run, so it assumes only this run's items
		// are in the cache.
		Progress = _progressCache.Sum(kvp => kvp.Value) / _currentCount;
	}

	private void Accept()
	{
		Close(true);
	}

	/// <summary>
	/// Cancel the upload task and close the view
	/// </summary>
	public void Cancel()
	{
		Message = "Canceling";

		// CancelSource is only set while loading or uploading, so there is nothing to cancel
		// otherwise.
		if (CancelSource != null)
		{
			CancelSource.Cancel();
		}

		// delete already uploaded files?

		var keep = false;

		// Only items with both a URL and an object id count as uploaded, so canceled or failed
		// items are never offered for deletion.
		List<string> objectIds = Items.Where(i => i.IsUploaded).Select(i => i.ObjectId).ToList();

		if (_cachedDrive != null && objectIds.Count > 0)
		{
			var e = new UploadCancelEventArgs($"Keep the {objectIds.Count} file{(objectIds.Count == 1 ? "" : "s")} already uploaded to Cloud?");

			OnShowCancelDialogRequested(e);

			keep = e.DialogResult;

			if (!keep)
			{
				// Not awaited, so the dialog closes without waiting for the deletion to finish.
				_ = Client.DeleteMultipleAsync(new DeleteMultipleRequest
				{
					DriveId = _cachedDrive.DriveId,

					ObjectIds = objectIds
				}, CancellationToken.None);
            }
		}

		// The close result is false unless the user chose to keep files already uploaded.
		Close(keep);
	}

	private void Close(bool result)
	{
		Cleanup();

		OnCloseRequested(FieldEventArgs.Create(result));
	}

	/// <summary>
	/// Clear the view for editing
	/// </summary>
	public override void Cleanup()
	{
		FolderViewModel.Cleanup();

		base.Cleanup();
	}

	#region IDisposable

	private bool disposedValue;

	/// <summary>
	/// Dispose method
	/// </summary>
	protected virtual void Dispose(bool disposing)
	{
		if (!disposedValue)
		{
			if (disposing)
			{
				// dispose managed state (managed objects)

				FolderViewModel.Dispose();
			}

			disposedValue = true;
		}
	}

	/// <summary>
	/// Dispose method
	/// </summary>
	public void Dispose()
	{
		Dispose(disposing: true);

		GC.SuppressFinalize(this);
	}

	#endregion IDisposable
}
