/*
 * Lets the user pick a source (a local file or a remote location), name and describe it, choose a
 * destination protocol with its connection fields, upload it, and hand back the uploaded location.
 * OnLoad fills the protocol list and selects an entry from saved settings. The selection handler
 * then fills the connection fields, and CheckState enables controls and the Upload button. Upload
 * either runs UploadLocalFile on a worker task, or first downloads a remote source into a temp
 * folder and calls UploadLocalFile from the download-completed handler. Uploader progress, error
 * and completion events are marshalled to the UI thread, where ShowError makes the form editable
 * again and CompleteUpload stores the result and enables OK. The uploader, downloader and temp
 * folder are shared state: they are swapped out under a lock and released by DisposeFileHandlers
 * before each upload attempt, after uploader errors and on dispose.
 */
using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.ViewModels.Settings;
using ContentManager.Util;
using ZALVATRO.CloudClient.ContentLibrary;
using ZALVATRO.ContentManagerShared.Upload;
using ZalvaTro.Base;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using static Logging;
using Signage;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ContentManager.UI.Forms
{
    /// <summary>
    /// Dialog that uploads a local or remote file to a content storage location.
    /// </summary>
    public class UploadDialog : Form, IAccessTokenContainer
    {
        #region fields

        /// <summary>
        /// Field for the <see cref="DynamicUrls.UploadSettings"/> instance.
        /// </summary>
        private readonly DynamicUrls.UploadSettings _uploadSettings;

        /// <summary>
        /// Field for <see cref="CloudViewModel"/>.
        /// </summary>
        private ItemBrowseDialogViewModel _cloudViewModel;

        /// <summary>
        /// Guards _location and the swap of _fileUploader, _downloader and _tempFolderPath.
        /// UI-thread handlers and the upload worker can reach these fields at the same time.
        /// </summary>
        readonly object _lock = new object();
        /// <summary>
        /// Location passed in by the caller, kept apart from _location, which is replaced by the
        /// uploaded location when an upload completes.
        /// </summary>
        DynamicUrl _originalLocation;
        DynamicUrl _location;
        /// <summary>
        /// Number of phases in the current upload: 1 for a local file, 2 when a remote source must
        /// be downloaded first. It scales the progress bar.
        /// </summary>
        int _totalSteps = 1;
        /// <summary>
        /// One-based index of the running phase. It is reset in UploadButton_Click and advanced
        /// once the download has been written to disk.
        /// </summary>
        int _currentStep = 1;
        FileUploader _fileUploader;
        DynamicUrlDownloader _downloader;
        /// <summary>
        /// Folder under the system temp path that holds downloaded or renamed copies. It is created
        /// on demand and deleted by DisposeFileHandlers, which also resets it to null.
        /// </summary>
        string _tempFolderPath;
        /// <summary>
        /// Upload connection saved in the database settings. It is used to preselect a protocol and
        /// to prefill the fields when the chosen protocol matches.
        /// </summary>
        SftpConnectionProperties _connectionPropsFromSettings;
        /// <summary>
        /// Display strings of the protocol combo box. They are compared to SelectedItem to map a
        /// choice to a Protocol value, so changing one changes that mapping.
        /// </summary>
        const string ZalvatroDriveValue = "ZALVATRO Drive";
        const string ZalvatroCloudValue = "ZALVATRO Cloud";
        const string ZalvatroValue = "ZALVATRO Services";
        const string LanValue = "LAN";
        const string FtpValue = "FTP";
        /// <summary>
        /// Mirrors the IsReadOnly property so the getter needs no UI-thread access.
        /// </summary>
        private bool _isReadOnly;
        /// <summary>
        /// True from the Upload click until an error or completion. While it is set, CheckState
        /// keeps the Upload button disabled.
        /// </summary>
        private bool _isBusy;
        /// <summary>
        /// Set once an upload finishes. It blocks further Upload clicks, stops path edits from
        /// replacing the result, and makes a Cancel delete the uploaded remote file.
        /// </summary>
        private bool _isComplete;
        private IContainer components;

        /// <summary>
        /// Copied onto the uploaded location in CompleteUpload.
        /// </summary>
        public DeploymentBehavior DeploymentBehavior { get; set; } = DeploymentBehavior.PreCache;
        /// <summary>
        /// Passed to the file picker only when it is not empty, so an empty filter leaves the
        /// picker unfiltered.
        /// </summary>
        public string FileDialogFilter { get; set; } = String.Empty;
        #endregion

        /// <summary>
        /// Constructor of the UploadDialog class. 
        /// </summary>
        /// <param name="uploadSettings">The upload settings to use for the upload.</param>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="uploadSettings"/> is null.</exception>
        public UploadDialog(DynamicUrls.UploadSettings uploadSettings)
        {
            // Controls must exist before the tooltip is attached to the error image on the next
            // lines.
            InitializeComponent();
            _uploadSettings = uploadSettings ?? throw new ArgumentNullException(nameof(uploadSettings));
            _uploadToolTip.SetToolTip(_hostErrorImage, "Invalid hostname");
        }

        /// <summary>
        /// When set, locks the source path so the user can only upload the given location. The UI
        /// change is posted to the UI thread when the setter is called from another thread.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get => _isReadOnly;
            set
            {
                _isReadOnly = value;
                Action action = () =>
                {
                    _browseButton.Enabled = !value;
                    _pathTextBox.ReadOnly = value;
                };
                if (_pathTextBox.InvokeRequired)
                {
                    // BeginInvoke queues the change without blocking the calling thread, so the
                    // controls update later on the UI thread.
                    BeginInvoke(action);
                }
                else
                {
                    action.Invoke();
                }
            }
        }
        /// <summary>
        /// Reads Context.DataHelper.Settings, so Context must be assigned before the dialog is
        /// shown.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            DatabaseSettings currentSettings = Context.DataHelper.Settings;
            // Settings may be null when the cloud flag and the connection properties are read.
            var isZalvatroCloudDatabase = currentSettings?.IsZalvatroCloudDatabase ?? false;
            // Clears the "<Status>" placeholder text set by the designer.
            this._statusLabel.Text = string.Empty;
            _connectionPropsFromSettings = currentSettings?.UploadConnectionProperties;
            object[] protocols;
            //NOTE: FB 165491: filter to more natural zalvatro cloud types: ftp, lan, or cloud.
            if (isZalvatroCloudDatabase)
            {
                //the applicaiton setting will trump having a zalvatro cloud upload as the default connection
                bool showAll = _uploadSettings.UserSettings.ShowAllContentStorageOptions;
                // Cloud databases always offer the cloud option first. FTP and LAN are added when
                // the user setting asks for all options or when the saved connection already uses
                // FTP or LAN.
                var protocolOptios = new List<object> { ZalvatroCloudValue };
                if (showAll || IsNonCloudProtocol(currentSettings.UploadConnectionProperties))
                {
                    protocolOptios.AddRange(new List<string> { FtpValue, LanValue });
                }
                protocols = protocolOptios.ToArray();
            }
            else
            {
                // Non-cloud databases get only FTP and LAN, with FTP at index 0 as the default.
                protocols = new object[] { FtpValue, LanValue };
            }
            _protocolComboBox.Items.AddRange(protocols);
            // A valid saved connection selects its protocol's entry. ComboBoxItemForProtocol
            // returns -1 when that entry is not listed, and Math.Max turns this into 0. Example: a
            // saved Sftp connection looks for ZalvatroValue, which OnLoad never adds, so the first
            // item is selected.
            if (_connectionPropsFromSettings != null && SftpConnectionProperties.IsValid(_connectionPropsFromSettings))
            {
                _protocolComboBox.SelectedIndex = Math.Max(ComboBoxItemForProtocol(_connectionPropsFromSettings.Protocol, protocols), 0);
            }
            else
            {
                _protocolComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns false for null, so a missing saved connection does not add FTP and LAN by
        /// itself.
        /// </summary>
        private static bool IsNonCloudProtocol(SftpConnectionProperties connectionProperties)
        {
            bool isStandard = false;
            if (connectionProperties != null)
            {
                var protocol = connectionProperties.Protocol;
                isStandard = protocol == Protocol.LAN || protocol == Protocol.FTP;
            }
            return isStandard;
        }

        /// <summary>
        /// Finds the index of the protocol's display string in the offered values, or -1 when it is
        /// absent. Every item is cast to string, so the array must hold only strings. Unlisted
        /// protocols map to index 0.
        /// </summary>
        private static int ComboBoxItemForProtocol(Protocol protocol, object[] comboBoxValues)
        {
            switch (protocol)
            {
                case Protocol.ZalvatroCloud:
                    return Array.FindIndex(comboBoxValues, x => (string)x == ZalvatroCloudValue);
                case Protocol.FTP:
                    return Array.FindIndex(comboBoxValues, x => (string)x == FtpValue);
                case Protocol.Sftp:
                    return Array.FindIndex(comboBoxValues, x => (string)x == ZalvatroValue);
                case Protocol.LAN:
                    return Array.FindIndex(comboBoxValues, x => (string)x == LanValue);
                default:
                    return 0;
            }
        }

        /// <summary>
        /// Optionally gets or sets valid file extensions instead using <see cref="DataModel.ContentDescriptor.AllValidFileExtensions"/> as the valid file extensions.
        /// </summary>
        /// <remarks>
        /// Set this value to null, to use the default extensions (<see cref="DataModel.ContentDescriptor.AllValidFileExtensions"/>).
        /// </remarks>
        public IEnumerable<string> ValidExtensions { get; set; }

        /// <summary>
        /// Hidden from the designer and its serialized code, so it is only assigned at run time.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual IPlayerContext Context { get; set; }

        #region private code

        /// <summary>
        /// Opens a single-file picker. The current path is used as the starting file name only when
        /// it is a valid path.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog fileDialog = new OpenFileDialog
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Title = "Select File"
            })
            {
                if (!string.IsNullOrEmpty(FileDialogFilter))
                {
                    fileDialog.Filter = FileDialogFilter;
                }
                if (IO.IsPathValid(_pathTextBox.Text))
                {
                    fileDialog.FileName = _pathTextBox.Text;
                }
                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    // Setting the text raises TextChanged, which also runs PathTextBox_Leave and
                    // updates ResourceLocation before the name is derived.
                    _pathTextBox.Text = fileDialog.FileName;
                    SetNameFromPath();
                }
            }
        }
        #region IAccessTokenContainer

        /// <summary>
        /// Gets the access token provided by the <see cref="OidcContext.Instance"/>.<see cref="OidcContext.AccessToken"/>.
        /// </summary>
        public string AccessToken => OidcContext.Instance?.AccessToken;

        #endregion
        /// <summary>
        /// Created lazily on first use, so the cloud browser is only built when a cloud option or
        /// button is used. Its error event is subscribed once, at creation. A missing database
        /// setting gives an empty company id.
        /// </summary>
        private ItemBrowseDialogViewModel CloudViewModel
        {
            get
            {
                if (_cloudViewModel is null)
                {
                    var settings = Context.DataHelper.Settings;
                    var cloudAccessSettings =
                        new CloudAccessSettings
                        {
                            BaseUrl = _uploadSettings.UserSettings.ZalvatroCloudServerUrl,
                            TokenContainer = this,
                            CompanyId = settings?.ZalvatroCloudCompanyId ?? Guid.Empty
                        };
                    _cloudViewModel = new ItemBrowseDialogViewModel(true, cloudAccessSettings);
                    _cloudViewModel.ControlViewModel.Error += CloudViewModel_Error;
                }

                return _cloudViewModel;
            }
        }

        /// <summary>
        /// Shows cloud-browser errors modally, owned by this dialog.
        /// </summary>
        private void CloudViewModel_Error(object sender, FieldEventArgs<string> e)
        {
            MessageBox.Show(this, e.Value, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void CloudBrowseButton_Click(object sender, EventArgs e)
        {
            // The cloud text box's Tag holds the chosen ItemViewModelBase. Reseeding the browser
            // with it opens the browser on the previous pick, or on nothing when the Tag is null.
            CloudViewModel.ControlViewModel.SelectedItem = _cloudPathTextBox.Tag as ItemViewModelBase;
            var result = _uploadSettings.DialogFactory.ShowItemBrowseDialog(CloudViewModel, this);
            // The factory returns a nullable bool. Only an explicit true accepts the pick, so a
            // closed or cancelled browser leaves the previous choice.
            if (result.HasValue && result.Value)
            {
                var selectedItem = CloudViewModel.ControlViewModel.SelectedItem;
                _cloudPathTextBox.Text = selectedItem?.FullName;
                _cloudPathTextBox.Tag = selectedItem;
            }
        }

        /// <summary>
        /// Setting this also sets ResourceLocation, which fills the path box and, for files, the
        /// name field. ResourceLocation is later replaced by the uploaded location while this value
        /// keeps the caller's input.
        /// </summary>
        public DynamicUrl OriginalResourceLocation
        {
            get => _originalLocation;
            set
            {
                _originalLocation = value;
                ResourceLocation = value;
            }
        }

        public DynamicUrl ResourceLocation
        {
            get
            {
                lock (_lock)
                {
                    return _location;
                }
            }
            // Writes the location to the path box, which raises TextChanged and re-enters
            // PathTextBox_Leave. For file locations it also derives the display name and
            // UploadedFilePath from the path.
            private set
            {
                lock (_lock)
                {
                    _location = value;
                    _pathTextBox.Text = _location.ToString();
                    if (DynamicUrlUtil.IsFile(_location, Context))
                    {
                        SetNameFromPath();
                    }
                }
            }
        }

        /// <summary>
        /// Holds the path box text at the moment the name was last derived from it, not the remote
        /// location.
        /// </summary>
        public string UploadedFilePath { get; private set; }

        /// <summary>
        /// Wired to the path box's TextChanged, Leave and MouseLeave events. A new location is
        /// built only when the text differs from the resolved current location. After completion
        /// the text is ignored, so the uploaded location is kept.
        /// </summary>
        private void PathTextBox_Leave(object sender, EventArgs e)
        {
            if (!_isComplete && _pathTextBox.Text != DynamicUrlUtil.GetResolved(ResourceLocation, Context).ToString())
            {
                ResourceLocation = new DynamicUrl(_pathTextBox.Text);
            }
            OnStateChanged();
        }

        /// <summary>
        /// Example: "C:\media\spring_promo.mp4" sets the name to "spring promo.mp4".
        /// UploadedFilePath is updated even when the text is blank.
        /// </summary>
        private void SetNameFromPath()
        {
            if (!string.IsNullOrWhiteSpace(_pathTextBox.Text))
            {
                var fileName = Path.GetFileName(_pathTextBox.Text);
                _nameTextBox.Text = fileName.Replace('_', ' ');
            }
            UploadedFilePath = _pathTextBox.Text;
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            OnStateChanged();
        }

        /// <summary>
        /// Sets all form values based on what is currently enabled etc..
        /// </summary>
        private void OnStateChanged()
        {
            // CheckState recomputes the enabled and visible states of the controls and the
            // validity of the form from the current selection and text.
            CheckState();
        }
        /// <summary>
        /// Locks every input so the values read by the upload cannot change. Releasing handlers
        /// left from a previous failed attempt also deletes their temp folder.
        /// </summary>
        private void UploadButton_Click(object sender, EventArgs e)
        {
            _uploadButton.Enabled = false;
            _isBusy = true;
            DisposeFileHandlers();
            _protocolComboBox.Enabled = false;
            _pathTextBox.ReadOnly = true;
            _browseButton.Enabled = false;
            _nameTextBox.ReadOnly = true;
            _descriptionTextBox.ReadOnly = true;
            _userTextBox.ReadOnly = true;
            _passwordTextBox.ReadOnly = true;
            _hostTextBox.ReadOnly = true;
            _portTextBox.ReadOnly = true;
            _remotePathTextBox.ReadOnly = true;
            _cloudBrowseButton.Enabled = false;

            _currentStep = 1;
            // A local file is uploaded directly on a thread-pool task. Any other location is first
            // fetched by the downloader, whose Completed handler continues with the upload.
            if (DynamicUrlUtil.IsFile(ResourceLocation, Context))
            {
                _totalSteps = 1;
                Task.Run(() => UploadLocalFile(DynamicUrlUtil.GetResolved(ResourceLocation, Context).Path));
            }
            else
            {
                _statusLabel.Text = "Downloading remote file.";
                _totalSteps = 2;
                _downloader = new DynamicUrlDownloader(ResourceLocation, Context, Signage.Settings.DownloadService);
                _downloader.FatalError += Downloader_FatalError;
                _downloader.Progress += Downloader_Progress;
                _downloader.Completed += Downloader_Completed;
                _downloader.PerformAsyncExecution();
            }
        }
        private void Downloader_Progress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            // Scales the download percentage by the current phase's share. Example: step 1 of 2 at
            // 80 percent sets the bar to (1/2)*80 = 40.
            var progress = (int)((((float)_currentStep) / _totalSteps) * e.PercentComplete);
            UpdateProgressBar(progress);
        }

        /// <summary>
        /// An empty TempPath means the downloader could not fetch this kind of location, and the
        /// upload is abandoned with an error.
        /// </summary>
        private void Downloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            var downloadResult = e.Value;
            if (string.IsNullOrEmpty(downloadResult.TempPath))
            {
                ShowError(new NotSupportedException("The current location is not supported for upload."));
                return;
            }
            try
            {
                EnsureTempFolderExists();
            }
            catch (Exception ex)
            {
                ShowError(ex);
                return;
            }
            // The file name comes from the download result inside the temp folder. A non-blank
            // name typed by the user replaces it.
            string localFileName = downloadResult.LocalFileName(_tempFolderPath);
            var cleanName = IO.CleanFileName(_nameTextBox.Text);
            if (!string.IsNullOrWhiteSpace(cleanName))
            {
                var extension = Path.GetExtension(localFileName);
                if (string.IsNullOrWhiteSpace(extension))
                {
                    extension = MimeType.Extension(downloadResult.MimeType).FirstOrDefault();
                }
                if (!string.IsNullOrWhiteSpace(extension))
                {
                    // Example: name "Intro" with a downloaded "clip.mp4" gives "Intro.mp4". With
                    // no file extension, the first extension for the MIME type is used, such as
                    // "png" giving "Intro.png". With neither, the downloaded file name stays.
                    localFileName = Path.ChangeExtension(cleanName, "." + extension.TrimStart('.'));
                }
            }
            var localFile = Path.Combine(_tempFolderPath, localFileName);
            // FileMode.Create overwrites a file of the same name left in the temp folder.
            using (var fs = new FileStream(localFile, FileMode.Create, FileAccess.Write))
            {
                downloadResult.Stream.CopyTo(fs);
            }
            // Advances to the upload phase, so upload progress is scaled by 2/2.
            _currentStep++;
            UploadLocalFile(localFile);
        }

        private void Downloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            ShowError(e.Value);
        }

        /// <summary>
        /// A zip archive is accepted only if every entry's extension is in the list. An empty
        /// archive passes. An unreadable archive counts as invalid. Entry extensions are
        /// lowercased first, like the outer file's extension.
        /// </summary>
        private static bool CheckZipExtensions(string zipPath, string[] validExtensions)
        {
            // Starts true, so a zip with no entries passes. Any exception while opening or reading
            // turns the result false.
            bool validZip = true;
            try
            {
                using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Read))
                {
                    foreach (var entry in zip.Entries)
                    {
                        var extension = Path.GetExtension(entry.FullName);
                        // A directory entry such as "media/" has no extension and yields an empty
                        // string, which must be in the list for the zip to pass.
                        extension = extension.TrimStart('.').ToLower();
                        if (!validExtensions.Contains(extension))
                        {
                            validZip = false;
                            break;
                        }
                    }
                }
            }
            catch
            {
                validZip = false;
            }
            return validZip;
        }

        /// <summary>
        /// May run on a worker thread, so every UI read or write below goes through Invoke or a
        /// marshalling helper. Each rejected file resets the bar, releases handlers and reports
        /// "File type is not accepted".
        /// </summary>
        private void UploadLocalFile(string localFile)
        {
            try
            {
                _statusLabel.Invoke(new Action(() => _statusLabel.Text = "Upload in progress."));
                // Normalizes the extension for comparison. Example: "Promo.MP4" becomes "mp4".
                string extension = Path.GetExtension(localFile).ToLower();
                extension = extension.TrimStart('.');
                // With no custom list, the default extensions apply and zip archives are checked
                // entry by entry. A custom list is matched against the outer extension only, and
                // zip contents are not inspected.
                if (ValidExtensions == null)
                {
                    var extensions = ContentDescriptor.AllValidFileExtensions();
                    if (extension == "zip")
                    {
                        if (!CheckZipExtensions(localFile, extensions))
                        {
                            UpdateProgressBar(0);
                            DisposeFileHandlers();
                            ShowError(new Exception("File type is not accepted"));
                            return;
                        }
                    }
                    else if (!extensions.Contains(extension))
                    {
                        UpdateProgressBar(0);
                        DisposeFileHandlers();
                        ShowError(new Exception("File type is not accepted"));
                        return;
                    }
                }
                else if (!ValidExtensions.Contains(extension))
                {
                    UpdateProgressBar(0);
                    DisposeFileHandlers();
                    ShowError(new Exception("File type is not accepted"));
                    return;
                }

                var currentSettings = Context.DataHelper.Settings;
                // The selected protocol and the text boxes are read on the UI thread, because this
                // method may run on a worker thread. If nothing matches, it falls back to FTP.
                string protocolText = Protocol.FTP.ToString();
                string nameText = null, hostText = null, userText = null, passwordText = null, remotePathText = null, portText = null, descriptionText = null;
                object cloudPathTag = null;
                // Invoke blocks until the UI thread has copied the values, so the locals are
                // filled before the switch below reads them.
                _protocolComboBox.Invoke(new Action(() =>
                {
                    protocolText = _protocolComboBox.SelectedItem as string;
                    nameText = _nameTextBox.Text;
                    hostText = _hostTextBox.Text;
                    userText = _userTextBox.Text;
                    passwordText = _passwordTextBox.Text;
                    remotePathText = _remotePathTextBox.Text;
                    portText = _portTextBox.Text;
                    descriptionText = _descriptionTextBox.Text;
                    cloudPathTag = _cloudPathTextBox.Tag;
                }));
                // Starts as FTP, so an unmatched or null selection uploads over FTP.
                Protocol protocol = Protocol.FTP;
                switch (protocolText)
                {
                    case ZalvatroValue:
                        protocol = Protocol.Sftp;
                        break;
                    case FtpValue:
                        protocol = Protocol.FTP;
                        break;
                    case LanValue:
                        protocol = Protocol.LAN;
                        break;
                    case ZalvatroCloudValue:
                        protocol = Protocol.ZalvatroCloud;
                        break;
                }
                // For cloud uploads with a name, the local file is copied into the temp folder
                // under the name, so the uploaded file carries it. This runs only when no temp
                // folder exists yet. A remote source already has one, because its downloaded copy
                // was named there.
                if (protocol == Protocol.ZalvatroCloud && !string.IsNullOrWhiteSpace(nameText))
                {
                    if (string.IsNullOrEmpty(_tempFolderPath))
                    {
                        // The bar switches to marquee while the copy runs and is restored in the
                        // finally block. The restore is skipped when the dialog is disposed, since
                        // a disposed control cannot be invoked.
                        var progressStyle = ProgressBarStyle.Blocks;
                        _progressBar.Invoke(new Action(() =>
                        {
                            progressStyle = _progressBar.Style;
                            _progressBar.Style = ProgressBarStyle.Marquee;
                        }));
                        try
                        {
                            EnsureTempFolderExists();
                            // Example: name "Spring Promo" and extension "mp4" give "<temp
                            // folder>\Spring Promo.mp4".
                            var destFile = Path.ChangeExtension(Path.Combine(_tempFolderPath, IO.CleanFileName(nameText)), "." + extension);
                            File.Copy(localFile, destFile);
                            // When the dialog was disposed during the copy, the folder holding the
                            // copy is deleted and the upload stops.
                            if (IsDisposed)
                            {
                                DeleteTempFolder(Path.GetDirectoryName(destFile));
                                return;
                            }
                            localFile = destFile;
                        }
                        catch (Exception ex)
                        {
                            ShowError(ex);
                            return;
                        }
                        finally
                        {
                            if (!IsDisposed)
                            {
                                _progressBar.Invoke(new Action(() => _progressBar.Style = progressStyle));
                            }
                        }
                    }
                }
                IUploadFile uploadFile = new LocalFile(localFile);

                var connectionProperties =
                    new SftpConnectionProperties
                    {
                        Protocol = protocol,
                        Username = userText,
                        Password = passwordText,
                        Hostname = GetHostnameForProtocol(protocol, _uploadSettings.UserSettings.ZalvatroCloudServerUrl, hostText),
                        Path = remotePathText
                    };
                // The port box is masked to up to five digits. An empty or unparsable value leaves
                // Port unset.
                if (int.TryParse(portText, out int port))
                {
                    connectionProperties.Port = port;
                }

                var companyId = currentSettings?.ZalvatroCloudCompanyId ?? Guid.Empty;
                if (protocol == Protocol.ZalvatroCloud)
                {
                    // For cloud uploads the destination path is the item id of the chosen cloud
                    // folder, or null when none is chosen. Any remote path text is discarded.
                    connectionProperties.Path = (cloudPathTag as ItemViewModelBase)?.ItemId;
                }
                // The uploader receives the dialog's hash code as a string, the file, its bare
                // file name, the description, the company id (empty when there are no settings),
                // and the shared download context.
                _fileUploader = UploaderFactory.CreateUploader(
                    connectionProperties, GetHashCode().ToString(),
                    uploadFile, Path.GetFileName(uploadFile.FileName),
                    descriptionText, companyId,
                    Signage.Settings.DownloadService.DownloadContext);
                _fileUploader.Progress += FileUploader_Progress;
                _fileUploader.Error += FileUploader_Error;
                _fileUploader.Complete += FileUploader_Complete;
                // Starts the upload without waiting for it. Progress, errors and completion arrive
                // through the handlers attached above, which marshal to the UI thread.
                _fileUploader.UploadAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("Error while uploading file.", ex);
                ShowError(ex);
            }
        }

        private void EnsureTempFolderExists()
        {
            if (string.IsNullOrEmpty(_tempFolderPath))
            {
                // A random folder name under the system temp path keeps separate uploads from
                // sharing files.
                _tempFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
                Directory.CreateDirectory(_tempFolderPath);
            }
        }

        /// <summary>
        /// Cloud uploads go to the configured cloud server URL, and every other protocol uses the
        /// host typed by the user.
        /// </summary>
        private static string GetHostnameForProtocol(Protocol protocol, string zalvatroCloudServerUrl, string hostText)
        {
            string host;
            if (protocol == Protocol.ZalvatroCloud)
            {
                host = zalvatroCloudServerUrl;
            }
            else
            {
                host = hostText;
            }
            return host;
        }

        private void FileUploader_Progress(object sender, ProgressEventArgs e)
        {
            // Same scaling as the download. Example: a local file (1 of 1) at 30 percent shows 30,
            // and a remote source in step 2 of 2 at 30 percent also shows 30.
            var progress = (int)(((float)_currentStep) / _totalSteps * e.Progress);
            UpdateProgressBar(progress);
        }

        private void FileUploader_Complete(object sender, EventArgs e)
        {
            CompleteUpload();
        }

        /// <summary>
        /// Releasing the handlers clears _fileUploader, so closing with Cancel afterwards needs no
        /// confirmation. A missing exception is replaced by one that carries the message.
        /// </summary>
        private void FileUploader_Error(object sender, FatalErrorEventArgs e)
        {
            UpdateProgressBar(0);
            DisposeFileHandlers();
            ShowError(e.Exception ?? new Exception(e.Message));
        }

        /// <summary>
        /// Called from worker and uploader threads. It re-posts itself to the UI thread before
        /// setting the bar.
        /// </summary>
        private void UpdateProgressBar(int progress)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<int>(UpdateProgressBar), progress);
                return;
            }
            _progressBar.Value = progress;
        }

        /// <summary>
        /// Marshals to the UI thread, then ends the busy state, keeps OK disabled and makes the
        /// inputs editable again so the user can retry. An HTTP 413 response gets its own "file is
        /// too large" message.
        /// </summary>
        private void ShowError(Exception ex)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action<Exception>(ShowError), ex);
                return;
            }
            _isBusy = false;
            _uploadButton.Enabled = true;
            _okButton.Enabled = false;

            this._statusLabel.Text = string.Empty;
            if (ex is BasicHttpResponseException bhr
                && bhr.StatusCode == HttpStatusCode.RequestEntityTooLarge)
            {
                MessageBox.Show("Error while uploading file: file is too large.", "Error Uploading File",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                MessageBox.Show("Error while uploading file: \"" + ex.Message + "\".", "Error Uploading File",
                    MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            _protocolComboBox.Enabled = true;
            _pathTextBox.ReadOnly = false;
            _browseButton.Enabled = true;
            _nameTextBox.ReadOnly = false;
            _descriptionTextBox.ReadOnly = false;
            _userTextBox.ReadOnly = false;
            _passwordTextBox.ReadOnly = false;
            _hostTextBox.ReadOnly = false;
            _portTextBox.ReadOnly = false;
            _remotePathTextBox.ReadOnly = false;
            _cloudBrowseButton.Enabled = true;
        }

        /// <summary>
        /// Runs on the UI thread. It writes _location directly instead of using the
        /// ResourceLocation setter, so the path box and name are left unchanged while callers read
        /// the uploaded location after OK.
        /// </summary>
        private void CompleteUpload()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(CompleteUpload));
                return;
            }
            _isBusy = false;
            _isComplete = true;
            _progressBar.Value = 100;
            _location = _fileUploader.Location;
            _location.DeploymentBehavior = DeploymentBehavior;
            _okButton.Enabled = true;
            _statusLabel.Text = "Upload complete.";
        }

        /// <summary>
        /// Acts only when the dialog is closed with Cancel while an uploader exists. A finished
        /// upload is deleted from the remote side. An upload in progress asks first: No keeps the
        /// dialog open, Yes cancels the upload.
        /// </summary>
        private void UploadDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool isCancel;
            lock (_lock)
            {
                isCancel = DialogResult == DialogResult.Cancel && _fileUploader != null;
            }
            if (isCancel)
            {
                if (_isComplete)
                {
                    lock (_lock)
                    {
                        _fileUploader?.DeleteRemote();
                    }
                }
                else
                {
                    var result = MessageBox.Show("A file upload is in progress. Are you sure you wish to cancel?", "Upload in Progress", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                    e.Cancel = DialogResult.No == result;
                    if (DialogResult.Yes == result)
                    {
                        lock (_lock)
                        {
                            _fileUploader?.CancelUpload();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Swaps the shared fields to null under the lock, then detaches handlers and disposes
        /// outside it. A second call finds nulls and does nothing besides deleting a null folder.
        /// </summary>
        private void DisposeFileHandlers()
        {
            FileUploader fileUploader;
            DynamicUrlDownloader downloader;
            string tempFolderPath;
            lock (_lock)
            {
                fileUploader = _fileUploader;
                downloader = _downloader;
                tempFolderPath = _tempFolderPath;
                _fileUploader = null;
                _downloader = null;
                _tempFolderPath = null;
            }
            if (fileUploader != null)
            {
                fileUploader.Progress -= FileUploader_Progress;
                fileUploader.Error -= FileUploader_Error;
                fileUploader.Complete -= FileUploader_Complete;
                fileUploader.Dispose();
            }
            if (downloader != null)
            {
                downloader.FatalError -= Downloader_FatalError;
                downloader.Completed -= Downloader_Completed;
                downloader.Dispose();
            }
            DeleteTempFolder(tempFolderPath);
        }

        /// <summary>
        /// A null path does nothing. A failed delete is logged as a warning instead of thrown, so
        /// cleanup never interrupts closing or retrying.
        /// </summary>
        private static void DeleteTempFolder(string tempFolderPath)
        {
            if (tempFolderPath != null)
            {
                try
                {
                    Directory.Delete(tempFolderPath, true);
                }
                catch (Exception ex)
                {
                    Logger.Warn($"Unable to delete temporary folder at \"{tempFolderPath}\".", ex);
                }
            }
        }
        #endregion

        #region ProtocolComboBox and related events

        /// <summary>
        /// Besides the designer components, releases the uploader, downloader and temp folder, and
        /// the cloud view model when it was created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                components?.Dispose();
                DisposeFileHandlers();
                _cloudViewModel?.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Resets the connection fields for the chosen protocol. Saved settings fill them only when
        /// the saved connection is valid and uses the same protocol. FTP always gets port "21", and
        /// every other protocol gets an empty port.
        /// </summary>
        private async void ProtocolComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            string port = string.Empty;
            Protocol protocol = Protocol.FTP;
            switch (_protocolComboBox.SelectedItem as string)
            {
                case ZalvatroValue:
                    protocol = Protocol.Sftp;
                    break;
                case ZalvatroCloudValue:
                    protocol = Protocol.ZalvatroCloud;
                    break;
                case FtpValue:
                    protocol = Protocol.FTP;
                    port = "21";
                    break;
                case LanValue:
                    protocol = Protocol.LAN;
                    break;
            }

            SftpConnectionProperties connectionProperties = new SftpConnectionProperties { Protocol = protocol };
            if (SftpConnectionProperties.IsValid(_connectionPropsFromSettings) &&
                _connectionPropsFromSettings.Protocol == protocol)
            {
                connectionProperties = _connectionPropsFromSettings;
            }

            _hostTextBox.Text = connectionProperties.Hostname;
            _portTextBox.Text = port;
            _userTextBox.Text = connectionProperties.Username;
            _passwordTextBox.Text = connectionProperties.Password;
            // Cloud connections keep their folder id in Path. It is used for the cloud folder
            // lookup below instead of being shown as a remote path.
            _remotePathTextBox.Text = protocol != Protocol.ZalvatroCloud ? connectionProperties.Path : string.Empty;
            _cloudPathTextBox.Text = string.Empty;
            _cloudPathTextBox.Tag = null;

            // Looks up the saved cloud folder asynchronously. The cloud text box and Tag are
            // filled only when a folder is found, and they stay cleared otherwise.
            if (protocol == Protocol.ZalvatroCloud)
            {
                var id = await CloudViewModel.ControlViewModel.SelectItemAsync(
                    new ItemMetadata { ItemType = ItemType.Folder, ItemId = connectionProperties.Path });
                if (id != null)
                {
                    _cloudPathTextBox.Text = id.FullName;
                    _cloudPathTextBox.Tag = id;
                }
            }

            CheckState();
        }

        /// <summary>
        /// Recomputes which fields apply to the selected protocol and whether Upload may be
        /// pressed. The remote path box and the cloud panel share one position, and only one of
        /// them is visible.
        /// </summary>
        private void CheckState()
        {
            var protocolType = _protocolComboBox.SelectedItem as string;

            _nameTextBox.Enabled = ZalvatroDriveValue == protocolType || ZalvatroCloudValue == protocolType;
            // Host and port are enabled for the ZalvatroValue and FTP options. User and password
            // are enabled for every option except the drive and the cloud.
            _descriptionTextBox.Enabled = _nameTextBox.Enabled || ZalvatroCloudValue == protocolType;

            _hostTextBox.Enabled = protocolType == ZalvatroValue || protocolType == FtpValue;
            _portTextBox.Enabled = protocolType == FtpValue;
            _userTextBox.Enabled = protocolType != ZalvatroDriveValue && protocolType != ZalvatroCloudValue;
            _passwordTextBox.Enabled = protocolType != ZalvatroDriveValue && protocolType != ZalvatroCloudValue;
            _remotePathTextBox.Enabled = protocolType == ZalvatroValue || protocolType == FtpValue || protocolType == LanValue;

            _remotePathTextBox.Visible = (ZalvatroCloudValue != protocolType);
            _cloudPathPanel.Visible = (ZalvatroCloudValue == protocolType);

            // Non-file sources always pass this first check. File sources need a valid resolved
            // path.
            bool validUploadSettings = !DynamicUrlUtil.IsFile(ResourceLocation, Context) || IO.IsPathValid(DynamicUrlUtil.GetResolved(ResourceLocation, Context).Path);
            bool isValidHost = true;
            switch (protocolType)
            {
                case ZalvatroValue:
                    // A ZalvatroValue host is rejected when it names a hosted service. The error
                    // icon shows in that case.
                    isValidHost = !IsHostedZalvatroServices(_hostTextBox.Text);
                    validUploadSettings = validUploadSettings
                        && !string.IsNullOrWhiteSpace(_hostTextBox.Text) && isValidHost;
                    break;
                // FTP requires a host and a user name, and LAN requires a remote path. The cloud
                // option adds no further checks here.
                case FtpValue:
                    validUploadSettings = validUploadSettings
                        && !string.IsNullOrWhiteSpace(_hostTextBox.Text) && !string.IsNullOrWhiteSpace(_userTextBox.Text);
                    break;
                case LanValue:
                    validUploadSettings = validUploadSettings
                        && !string.IsNullOrWhiteSpace(_remotePathTextBox.Text);
                    break;
            }
            // Upload stays disabled while busy and after completion, whatever the fields contain.
            _uploadButton.Enabled = !_isComplete && !_isBusy && validUploadSettings;
            _hostErrorImage.Visible = !isValidHost;
        }

        /// <summary>
        /// Case-insensitive substring match against the listed domains. Example:
        /// "FILES.Vendor.example" is lowercased to "files.vendor.example" and matches. A blank host
        /// returns false.
        /// </summary>
        public static bool IsHostedZalvatroServices(string hostName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return false;
            }

            hostName = hostName.ToLowerInvariant();
            return hostName.Contains("vendorcloud.example") || hostName.Contains("vendor-interactive.example") || hostName.Contains("vendor.example") || hostName.Contains("vendortest.example");
        }

        /// <summary>
        /// Builds and lays out the controls. The path box's TextChanged, Leave and MouseLeave
        /// events all run PathTextBox_Leave. The name, user, host and remote path boxes rerun
        /// CheckState on each change, while edits to the description and port do not.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            _sourceLabel = new Label();
            _destinationLabel = new Label();
            _cancelButton = new Button();
            _okButton = new Button();
            _pathTextBox = new TextBox();
            _fileLabel = new Label();
            _browseButton = new Button();
            _nameLabel = new Label();
            _descriptionLabel = new Label();
            _nameTextBox = new TextBox();
            _descriptionTextBox = new TextBox();
            _progressBar = new ProgressBar();
            _uploadButton = new Button();
            _userLabel = new Label();
            _userTextBox = new TextBox();
            _passwordLabel = new Label();
            _passwordTextBox = new TextBox();
            _protocolLabel = new Label();
            _statusLabel = new Label();
            _protocolComboBox = new ComboBox();
            _portLabel = new Label();
            _remotPathLabel = new Label();
            _hostNameLabel = new Label();
            _remotePathTextBox = new TextBox();
            _hostTextBox = new TextBox();
            _portTextBox = new MaskedTextBox();
            _cloudPathPanel = new Panel();
            _cloudPathTextBox = new TextBox();
            _cloudBrowseButton = new Button();
            _hostErrorImage = new PictureBox();
            _uploadToolTip = new ToolTip(components);
            _cloudPathPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)_hostErrorImage).BeginInit();
            SuspendLayout();
            // 
            // _sourceLabel
            // 
            _sourceLabel.AutoSize = true;
            _sourceLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            _sourceLabel.Location = new System.Drawing.Point(13, 13);
            _sourceLabel.Name = "_sourceLabel";
            _sourceLabel.Size = new System.Drawing.Size(57, 16);
            _sourceLabel.TabIndex = 0;
            _sourceLabel.Text = "Source";
            // 
            // _destinationLabel
            // 
            _destinationLabel.AutoSize = true;
            _destinationLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, 0);
            _destinationLabel.Location = new System.Drawing.Point(13, 87);
            _destinationLabel.Name = "_destinationLabel";
            _destinationLabel.Size = new System.Drawing.Size(86, 16);
            _destinationLabel.TabIndex = 4;
            _destinationLabel.Text = "Destination";
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new System.Drawing.Point(315, 420);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new System.Drawing.Size(75, 23);
            _cancelButton.TabIndex = 28;
            _cancelButton.Text = "Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.DialogResult = DialogResult.OK;
            _okButton.Enabled = false;
            _okButton.Location = new System.Drawing.Point(234, 420);
            _okButton.Name = "_okButton";
            _okButton.Size = new System.Drawing.Size(75, 23);
            _okButton.TabIndex = 27;
            _okButton.Text = "OK";
            _okButton.UseVisualStyleBackColor = true;
            // 
            // _pathTextBox
            // 
            _pathTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _pathTextBox.Location = new System.Drawing.Point(73, 38);
            _pathTextBox.Margin = new Padding(2);
            _pathTextBox.Name = "_pathTextBox";
            _pathTextBox.Size = new System.Drawing.Size(286, 20);
            _pathTextBox.TabIndex = 2;
            _pathTextBox.TextChanged += PathTextBox_Leave;
            _pathTextBox.Leave += PathTextBox_Leave;
            _pathTextBox.MouseLeave += PathTextBox_Leave;
            // 
            // _fileLabel
            // 
            _fileLabel.AutoSize = true;
            _fileLabel.Location = new System.Drawing.Point(13, 41);
            _fileLabel.Margin = new Padding(2, 0, 2, 0);
            _fileLabel.Name = "_fileLabel";
            _fileLabel.Size = new System.Drawing.Size(51, 13);
            _fileLabel.TabIndex = 1;
            _fileLabel.Text = "&Location:";
            // 
            // _browseButton
            // 
            _browseButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            _browseButton.Location = new System.Drawing.Point(363, 37);
            _browseButton.Margin = new Padding(2);
            _browseButton.Name = "_browseButton";
            _browseButton.Size = new System.Drawing.Size(27, 20);
            _browseButton.TabIndex = 3;
            _browseButton.Text = "...";
            _browseButton.UseVisualStyleBackColor = true;
            _browseButton.Click += BrowseButton_Click;
            // 
            // _nameLabel
            // 
            _nameLabel.AutoSize = true;
            _nameLabel.Location = new System.Drawing.Point(13, 146);
            _nameLabel.Margin = new Padding(2, 0, 2, 0);
            _nameLabel.Name = "_nameLabel";
            _nameLabel.Size = new System.Drawing.Size(38, 13);
            _nameLabel.TabIndex = 7;
            _nameLabel.Text = "&Name:";
            // 
            // _descriptionLabel
            // 
            _descriptionLabel.AutoSize = true;
            _descriptionLabel.Location = new System.Drawing.Point(13, 170);
            _descriptionLabel.Margin = new Padding(2, 0, 2, 0);
            _descriptionLabel.Name = "_descriptionLabel";
            _descriptionLabel.Size = new System.Drawing.Size(63, 13);
            _descriptionLabel.TabIndex = 9;
            _descriptionLabel.Text = "&Description:";
            // 
            // _nameTextBox
            // 
            _nameTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _nameTextBox.Location = new System.Drawing.Point(73, 143);
            _nameTextBox.Margin = new Padding(2);
            _nameTextBox.Name = "_nameTextBox";
            _nameTextBox.Size = new System.Drawing.Size(317, 20);
            _nameTextBox.TabIndex = 8;
            _nameTextBox.TextChanged += TextBox_TextChanged;
            // 
            // _descriptionTextBox
            // 
            _descriptionTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _descriptionTextBox.Location = new System.Drawing.Point(73, 167);
            _descriptionTextBox.Margin = new Padding(2);
            _descriptionTextBox.Name = "_descriptionTextBox";
            _descriptionTextBox.Size = new System.Drawing.Size(317, 20);
            _descriptionTextBox.TabIndex = 10;
            // 
            // _progressBar
            // 
            _progressBar.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _progressBar.Location = new System.Drawing.Point(16, 378);
            _progressBar.Name = "_progressBar";
            _progressBar.Size = new System.Drawing.Size(374, 23);
            _progressBar.TabIndex = 25;
            // 
            // _uploadButton
            // 
            _uploadButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _uploadButton.Enabled = false;
            _uploadButton.Location = new System.Drawing.Point(153, 420);
            _uploadButton.Name = "_uploadButton";
            _uploadButton.Size = new System.Drawing.Size(75, 23);
            _uploadButton.TabIndex = 26;
            _uploadButton.Text = "&Upload";
            _uploadButton.UseVisualStyleBackColor = true;
            _uploadButton.Click += UploadButton_Click;
            // 
            // _userLabel
            // 
            _userLabel.AutoSize = true;
            _userLabel.Location = new System.Drawing.Point(13, 195);
            _userLabel.Margin = new Padding(2, 0, 2, 0);
            _userLabel.Name = "_userLabel";
            _userLabel.Size = new System.Drawing.Size(61, 13);
            _userLabel.TabIndex = 12;
            _userLabel.Text = "U&ser name:";
            // 
            // _userTextBox
            // 
            _userTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _userTextBox.Location = new System.Drawing.Point(73, 192);
            _userTextBox.Margin = new Padding(2);
            _userTextBox.Name = "_userTextBox";
            _userTextBox.Size = new System.Drawing.Size(317, 20);
            _userTextBox.TabIndex = 13;
            _userTextBox.TextChanged += TextBox_TextChanged;
            // 
            // _passwordLabel
            // 
            _passwordLabel.AutoSize = true;
            _passwordLabel.Location = new System.Drawing.Point(13, 219);
            _passwordLabel.Margin = new Padding(2, 0, 2, 0);
            _passwordLabel.Name = "_passwordLabel";
            _passwordLabel.Size = new System.Drawing.Size(56, 13);
            _passwordLabel.TabIndex = 14;
            _passwordLabel.Text = "Pa&ssword:";
            // 
            // _passwordTextBox
            // 
            _passwordTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _passwordTextBox.Location = new System.Drawing.Point(73, 216);
            _passwordTextBox.Margin = new Padding(2);
            _passwordTextBox.Name = "_passwordTextBox";
            _passwordTextBox.Size = new System.Drawing.Size(317, 20);
            _passwordTextBox.TabIndex = 15;
            _passwordTextBox.UseSystemPasswordChar = true;
            // 
            // _protocolLabel
            // 
            _protocolLabel.AutoSize = true;
            _protocolLabel.Location = new System.Drawing.Point(13, 120);
            _protocolLabel.Margin = new Padding(2, 0, 2, 0);
            _protocolLabel.Name = "_protocolLabel";
            _protocolLabel.Size = new System.Drawing.Size(49, 13);
            _protocolLabel.TabIndex = 5;
            _protocolLabel.Text = "&Protocol:";
            // 
            // _statusLabel
            // 
            _statusLabel.AutoSize = true;
            _statusLabel.Location = new System.Drawing.Point(13, 351);
            _statusLabel.Margin = new Padding(2, 0, 2, 0);
            _statusLabel.Name = "_statusLabel";
            _statusLabel.Size = new System.Drawing.Size(49, 13);
            _statusLabel.TabIndex = 24;
            _statusLabel.Text = "<Status>";
            // 
            // _protocolComboBox
            // 
            _protocolComboBox.FormattingEnabled = true;
            _protocolComboBox.Location = new System.Drawing.Point(73, 117);
            _protocolComboBox.Name = "_protocolComboBox";
            _protocolComboBox.Size = new System.Drawing.Size(192, 21);
            _protocolComboBox.TabIndex = 6;
            _protocolComboBox.SelectedValueChanged += ProtocolComboBox_SelectedValueChanged;
            // 
            // _portLabel
            // 
            _portLabel.AutoSize = true;
            _portLabel.Location = new System.Drawing.Point(13, 266);
            _portLabel.Margin = new Padding(2, 0, 2, 0);
            _portLabel.Name = "_portLabel";
            _portLabel.Size = new System.Drawing.Size(29, 13);
            _portLabel.TabIndex = 18;
            _portLabel.Text = "P&ort:";
            // 
            // _remotPathLabel
            // 
            _remotPathLabel.AutoSize = true;
            _remotPathLabel.Location = new System.Drawing.Point(13, 291);
            _remotPathLabel.Margin = new Padding(2, 0, 2, 0);
            _remotPathLabel.Name = "_remotPathLabel";
            _remotPathLabel.Size = new System.Drawing.Size(32, 13);
            _remotPathLabel.TabIndex = 20;
            _remotPathLabel.Text = "P&ath:";
            // 
            // _hostNameLabel
            // 
            _hostNameLabel.AutoSize = true;
            _hostNameLabel.Location = new System.Drawing.Point(13, 243);
            _hostNameLabel.Margin = new Padding(2, 0, 2, 0);
            _hostNameLabel.Name = "_hostNameLabel";
            _hostNameLabel.Size = new System.Drawing.Size(32, 13);
            _hostNameLabel.TabIndex = 16;
            _hostNameLabel.Text = "&Host:";
            // 
            // _remotePathTextBox
            // 
            _remotePathTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _remotePathTextBox.Location = new System.Drawing.Point(73, 288);
            _remotePathTextBox.Margin = new Padding(2);
            _remotePathTextBox.Name = "_remotePathTextBox";
            _remotePathTextBox.Size = new System.Drawing.Size(317, 20);
            _remotePathTextBox.TabIndex = 21;
            _remotePathTextBox.TextChanged += TextBox_TextChanged;
            // 
            // _hostTextBox
            // 
            _hostTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _hostTextBox.Location = new System.Drawing.Point(73, 240);
            _hostTextBox.Margin = new Padding(2);
            _hostTextBox.Name = "_hostTextBox";
            _hostTextBox.Size = new System.Drawing.Size(317, 20);
            _hostTextBox.TabIndex = 17;
            _hostTextBox.TextChanged += TextBox_TextChanged;
            // 
            // _portTextBox
            // 
            _portTextBox.HidePromptOnLeave = true;
            _portTextBox.InsertKeyMode = InsertKeyMode.Overwrite;
            _portTextBox.Location = new System.Drawing.Point(73, 264);
            _portTextBox.Mask = "99999";
            _portTextBox.Name = "_portTextBox";
            _portTextBox.PromptChar = ' ';
            _portTextBox.Size = new System.Drawing.Size(78, 20);
            _portTextBox.TabIndex = 19;
            // 
            // _cloudPathPanel
            // 
            _cloudPathPanel.Controls.Add(_cloudPathTextBox);
            _cloudPathPanel.Controls.Add(_cloudBrowseButton);
            _cloudPathPanel.Location = new System.Drawing.Point(73, 288);
            _cloudPathPanel.Name = "_cloudPathPanel";
            _cloudPathPanel.Size = new System.Drawing.Size(317, 20);
            _cloudPathPanel.TabIndex = 22;
            // 
            // _cloudPathTextBox
            // 
            _cloudPathTextBox.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right)));
            _cloudPathTextBox.Enabled = false;
            _cloudPathTextBox.Location = new System.Drawing.Point(0, 0);
            _cloudPathTextBox.Margin = new Padding(0);
            _cloudPathTextBox.Name = "_cloudPathTextBox";
            _cloudPathTextBox.Size = new System.Drawing.Size(286, 20);
            _cloudPathTextBox.TabIndex = 22;
            // 
            // _cloudBrowseButton
            // 
            _cloudBrowseButton.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
            _cloudBrowseButton.Location = new System.Drawing.Point(290, 0);
            _cloudBrowseButton.Margin = new Padding(0);
            _cloudBrowseButton.Name = "_cloudBrowseButton";
            _cloudBrowseButton.Size = new System.Drawing.Size(27, 20);
            _cloudBrowseButton.TabIndex = 23;
            _cloudBrowseButton.Text = "...";
            _cloudBrowseButton.UseVisualStyleBackColor = true;
            _cloudBrowseButton.Click += CloudBrowseButton_Click;
            // 
            // _hostErrorImage
            // 
            _hostErrorImage.Image = ContentManager.UI.Forms.Properties.Resources.Error;
            _hostErrorImage.Location = new System.Drawing.Point(51, 242);
            _hostErrorImage.Margin = new Padding(0);
            _hostErrorImage.Name = "_hostErrorImage";
            _hostErrorImage.Size = new System.Drawing.Size(16, 16);
            _hostErrorImage.SizeMode = PictureBoxSizeMode.AutoSize;
            _hostErrorImage.TabIndex = 29;
            _hostErrorImage.TabStop = false;
            _hostErrorImage.Visible = false;
            // 
            // _uploadToolTip
            // 
            _uploadToolTip.AutomaticDelay = 0;
            // 
            // UploadDialog
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new System.Drawing.Size(402, 455);
            Controls.Add(_hostErrorImage);
            Controls.Add(_cloudPathPanel);
            Controls.Add(_portTextBox);
            Controls.Add(_hostTextBox);
            Controls.Add(_remotePathTextBox);
            Controls.Add(_hostNameLabel);
            Controls.Add(_remotPathLabel);
            Controls.Add(_portLabel);
            Controls.Add(_protocolComboBox);
            Controls.Add(_statusLabel);
            Controls.Add(_protocolLabel);
            Controls.Add(_passwordTextBox);
            Controls.Add(_passwordLabel);
            Controls.Add(_userTextBox);
            Controls.Add(_userLabel);
            Controls.Add(_uploadButton);
            Controls.Add(_progressBar);
            Controls.Add(_descriptionTextBox);
            Controls.Add(_nameTextBox);
            Controls.Add(_descriptionLabel);
            Controls.Add(_nameLabel);
            Controls.Add(_pathTextBox);
            Controls.Add(_fileLabel);
            Controls.Add(_browseButton);
            Controls.Add(_cancelButton);
            Controls.Add(_okButton);
            Controls.Add(_destinationLabel);
            Controls.Add(_sourceLabel);
            Icon = Properties.Resources.ContentManagerClient;
            MinimumSize = new System.Drawing.Size(300, 480);
            Name = "UploadDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.Manual;
            Text = "Upload File";
            FormClosing += UploadDialog_FormClosing;
            _cloudPathPanel.ResumeLayout(false);
            _cloudPathPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)_hostErrorImage).EndInit();
            ResumeLayout(false);
            PerformLayout();

        }

        #endregion
        /// <summary>
        /// Controls created in InitializeComponent and disposed through the form's control tree.
        /// </summary>
        private Label _sourceLabel;
        private Label _destinationLabel;
        private Button _cancelButton;
        private Button _okButton;
        private TextBox _pathTextBox;
        private Label _fileLabel;
        private Button _browseButton;
        private Label _nameLabel;
        private Label _descriptionLabel;
        private TextBox _nameTextBox;
        private TextBox _descriptionTextBox;
        private ProgressBar _progressBar;
        private Button _uploadButton;
        private Label _userLabel;
        private TextBox _userTextBox;
        private Label _passwordLabel;
        private TextBox _passwordTextBox;
        private Label _protocolLabel;
        private Label _statusLabel;
        private ComboBox _protocolComboBox;
        private Label _portLabel;
        private Label _remotPathLabel;
        private Label _hostNameLabel;
        private TextBox _remotePathTextBox;
        private TextBox _hostTextBox;
        private MaskedTextBox _portTextBox;
        private Panel _cloudPathPanel;
        private TextBox _cloudPathTextBox;
        private Button _cloudBrowseButton;
        private PictureBox _hostErrorImage;
        private ToolTip _uploadToolTip;
    }
}
