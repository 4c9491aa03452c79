using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using ContentManager.DataModel;
using ZALVATRO.ContentManagerShared.Upload;
using ZalvaTro.UtilWpf.ViewModels;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using RelayCommand = GalaSoft.MvvmLight.Command.RelayCommand;
using Nito.Mvvm;
using ZalvaTro.DriveClient;

namespace ContentManager.UI.ViewModels.ZalvatroDrive
{
    public class ReplaceZalvatroDriveFileViewModel : ViewModelBase
    {
        private readonly Content _content;
        private readonly string _fileExtension;

        private readonly string _host;
        private readonly string _userName;
        private readonly string _password;
        private readonly string _zalvatroDriveInstanceName;

        private CancellationTokenSource _cancelTokenSource;

        private string _title;
        private string _description;
        private string _statusText;
        private int _progress;
        private string _selectedFileSystemPath;
        private bool _isBusy;

        private RelayCommand _selectFileCommand;
        private AsyncCommand _uploadCommand;
        private RelayCommand _cancelCommand;
        private RelayCommand _okCommand;

        public ReplaceZalvatroDriveFileViewModel(Content content, string zalvatroDriveHost, string zalvatroDriveUser, string zalvatroDrivePassword, string zalvatroDriveInstanceName)
        {
            _content = content;
            // Throws a NullReferenceException if content or its DynamicUrl is null, because
            // neither is checked.
            FileUrl = content.DynamicUrl.ToString();
            // The extension includes the leading dot, for example ".mp4", and is used both for the
            // dialog filter and for the upload check.
            _fileExtension = Path.GetExtension(content.DynamicUrl.Path);

            _host = zalvatroDriveHost;
            _userName = zalvatroDriveUser;
            _password = zalvatroDrivePassword;
            _zalvatroDriveInstanceName = zalvatroDriveInstanceName;
        }

        /// <summary>
        /// The name of the content whose file is replaced.
        /// </summary>
        public string ContentName => _content.Name;

        /// <summary>
        /// Immutable.
        /// The URL of the content's file.
        /// </summary>
        public string FileUrl { get; }

        /// <summary>
        /// Set to the <see cref="Path.GetFileNameWithoutExtension(string)"/> of the selected file,
        /// but can be modified.
        /// </summary>
        public string Title
        {
            get => _title;
            set => Set(() => Title, ref _title, value);
        }

        /// <summary>
        /// Description of the uploaded file; can be modified.
        /// </summary>
        public string Description
        {
            get => _description;
            set => Set(() => Description, ref _description, value);
        }

        /// <summary>
        /// Status text - displays the progress of this view model, e.g. "Uploading file to ZALVATRO Drive..."
        /// </summary>
        public string StatusText
        {
            get => _statusText;
            set => Set(() => StatusText, ref _statusText, value);
        }

        /// <summary>
        /// Progress of the upload operation to upload a file to ZALVATRO Drive,
        /// displayed by the progress bar and a percentage next to the progress bar.
        /// </summary>
        public int Progress
        {
            get => _progress;
            set => Set(() => Progress, ref _progress, value);
        }

        /// <summary>
        /// Represents the real file having been selected in the file system.
        /// This value can represent a file that does not exist.
        /// </summary>
        public string SelectedFileSystemPath
        {
            get => _selectedFileSystemPath;
            set
            {
                if (Set(() => SelectedFileSystemPath, ref _selectedFileSystemPath, value))
                {
                    _uploadCommand?.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Indicates whether an upload operation is ongoing.
        /// </summary>
        private bool IsBusy
        {
            get => _isBusy;
            set
            {
                Set(() => IsBusy, ref _isBusy, value);
                // The upload command's availability depends on IsBusy, so it must be re-queried
                // every time IsBusy changes. This requires UploadCommand to have been read first;
                // otherwise _uploadCommand is null here.
                _uploadCommand.RaiseCanExecuteChanged();
            }
        }

        /// <summary>
        /// Opens the dialog for browsing the file system.
        /// </summary>
        public ICommand SelectFileCommand => _selectFileCommand ??
                                             (_selectFileCommand =
                                                 new RelayCommand(OnShowFileBrowseDialogRequested));

        /// <summary>
        /// Starts the upload process.
        /// </summary>
        public IAsyncCommand UploadCommand => _uploadCommand ??
                                              (_uploadCommand =
                                                  new AsyncCommand(UploadAsync, CanUploadAsync));

        /// <summary>
        /// Command to close the <see cref="Window"/>.
        /// </summary>
        public ICommand CancelCommand => _cancelCommand ??
                                         (_cancelCommand =
                                             new RelayCommand(Close));

        /// <summary>
        /// Command to close the <see cref="Window"/>
        /// </summary>
        public ICommand OkCommand => _okCommand ??
                                     (_okCommand =
                                         new RelayCommand(Close, CanAccept));

        /// <summary>
        /// Cancels the ongoing upload operation.
        /// </summary>
        public override void Cleanup()
        {
            // Cancels an upload that is still running when the view model is torn down.
            // Cancellation only has an effect while UploadAsync holds a token source.
            _cancelTokenSource?.Cancel();
            base.Cleanup();
        }

        /// <summary>
        /// Event raised when the <see cref="SelectFileCommand"/> was executed
        /// and displaying a <see cref="OpenFileDialog"/> is required.
        /// </summary>
        public event EventHandler<ShowBrowseDialogEventArgs> ShowFileBrowseDialogRequested;

        private void OnShowFileBrowseDialogRequested()
        {
            EventHandler<ShowBrowseDialogEventArgs> handler = ShowFileBrowseDialogRequested;
            // With no subscriber, nothing is selected and the current path is kept.
            if (handler != null)
            {
                // Builds the filter as "<ext> Files|*<ext>" so the dialog only offers files of the
                // replaced file's type. The current path is passed in so the dialog can start from
                // it.
                var args = new ShowBrowseDialogEventArgs($"{_fileExtension} Files|*{_fileExtension}")
                {
                    Path = SelectedFileSystemPath
                };

                handler(this, args);

                // An empty path means the dialog was dismissed; the previous selection and Title
                // are then kept. A new selection overwrites any Title the user edited.
                if (!string.IsNullOrWhiteSpace(args.Path))
                {
                    SelectedFileSystemPath = args.Path;
                    Title = Path.GetFileNameWithoutExtension(args.Path);
                }
            }
        }

        /// <summary>
        /// Indicates that the <see cref="CancelCommand"/> was executed
        /// and that the View needs to close.
        /// </summary>
        public event EventHandler<EventArgs> Closing;

        private void OnClosing()
        {
            Closing?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Whether the user is allowed to execute the <see cref="UploadCommand" />.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the user is allowed to execute the UploadCommand; <c>false</c> otherwise.
        /// </returns>
        private bool CanUpload()
        {
            return !IsBusy &&
                   !string.IsNullOrWhiteSpace(SelectedFileSystemPath);
        }

        private ICanExecuteChanged CanUploadAsync(object o)
        {
            // Evaluated when the command is created or re-queried. Changing SelectedFileSystemPath
            // alone does not raise a re-query.
            return new WeakCanExecuteChanged(CanUpload());
        }

        /// <summary>
        /// Uploads <see cref="SelectedFileSystemPath"/> to ZALVATRO Drive.
        /// </summary>
        private async Task UploadAsync()
        {
            // The comparison ignores case, so ".MP4" matches ".mp4". A null path throws here
            // because GetExtension returns null.
            if (!Path.GetExtension(SelectedFileSystemPath).Equals(_fileExtension, StringComparison.OrdinalIgnoreCase))
            {
                StatusText =
                    $"The file has an incorrect file extension. Please select a {_fileExtension} file to upload.";
                return;
            }

            // Created before the stream and the try block so that the finally block can always
            // dispose it.
            _cancelTokenSource = new CancellationTokenSource();

            // Opened outside the try block, so a missing or locked file throws straight out of the
            // command and no status text is set. A file that is already open is then held until
            // the finally block runs.
            Stream inputStream = new FileStream(
                SelectedFileSystemPath,
                FileMode.Open,
                FileAccess.Read);

            StatusText = "Uploading file to ZALVATRO Drive...";
            Progress = 0;

            try
            {
                // Set before the quota is fetched, so the commands are disabled for the whole run.
                IsBusy = true;
                IZalvatroDriveClient driveClient = new ZalvatroDriveClient(_host, _userName, _password);

                string instanceType = _zalvatroDriveInstanceName;

                // The quota is checked before uploading so that a full drive fails fast instead of
                // partway through the transfer.
                QuotaReport fetchQuotaReportAsync = await driveClient.FetchQuotaReportAsync(instanceType, _cancelTokenSource.Token);

                // A null report skips the check and the upload proceeds. An upload can still push
                // usage past the limit if it starts while usage is just below the maximum.
                if (fetchQuotaReportAsync != null && fetchQuotaReportAsync.BytesUsed >= fetchQuotaReportAsync.MaxBytes)
                {
                    throw new QuotaExceededException(fetchQuotaReportAsync.BytesUsed, fetchQuotaReportAsync.MaxBytes);
                }

                var uploadRequest = new UploadRequest
                {
                    FileName = SelectedFileSystemPath,
                    ContentLength = -1,
                    InputStream = inputStream,
                    Title = Title,
                    Description = Description,
                    InstanceType = _zalvatroDriveInstanceName,
                    DownloadUrl = FileUrl,
                };

                // Progress<T> captures the UI synchronization context here, so progress updates
                // are raised on the UI thread.
                var progressToRaisePropertyChangedEvents = new Progress<int>(x => Progress = x);
                await driveClient.UploadFileAsync(uploadRequest, progressToRaisePropertyChangedEvents, _cancelTokenSource.Token);

                StatusText = "Upload completed successfully";
            }
            catch (OperationCanceledException)
            {
                // Progress is reset so a canceled or failed upload does not leave a partial bar.
                StatusText = "Uploading file to ZALVATRO Drive was canceled.";
                Progress = 0;
            }
            catch (Exception ex)
            {
                StatusText = $"Error while uploading file to ZALVATRO Drive: {ex.Message}";
                Progress = 0;
            }
            finally
            {
                _cancelTokenSource.Dispose();
                // Cleared so that Cleanup after completion does not cancel a disposed source.
                _cancelTokenSource = null;

                inputStream.Dispose();
                // Set last so the commands re-enable only after the stream has been released.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Execute the <see cref="CancelCommand"/>.
        /// </summary>
        private void Close()
        {
            OnClosing();
        }

        /// <summary>
        /// Whether the user is allowed to execute the <see cref="OkCommand" />.
        /// </summary>
        /// <returns>
        /// <c>true</c> if the user is allowed to execute the OkCommand; <c>false</c> otherwise.
        /// </returns>
        private bool CanAccept()
        {
            return !IsBusy;
        }
    }
}
