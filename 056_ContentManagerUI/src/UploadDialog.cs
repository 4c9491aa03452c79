/*
 * Runs a Windows Forms dialog that takes a source location, sends it to a destination picked from
 * a protocol list, and afterwards exposes the uploaded location through ResourceLocation. OnLoad
 * fills the protocol list from settings. ProtocolComboBox_SelectedValueChanged fills the
 * connection fields, and CheckState re-enables controls and the Upload button after changes.
 * Uploading either sends a local file directly or first downloads the source into a temporary
 * folder; both paths converge in UploadLocalFile, which checks extensions and builds the uploader
 * through UploaderFactory. Transfer events are brought back to the UI thread with Invoke or
 * BeginInvoke, and the uploader, downloader and temp folder are shared under _lock and released
 * together by DisposeFileHandlers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;

using ContentManager.DataModel;
using ContentManager.DataModel.Security;
using ContentManager.UI.Settings;
using ContentManager.UI.Shared.Settings;
using ContentManager.UI.Utilities;
using ContentManager.UI.ViewModels.Cloud.ContentLibrary;
using ContentManager.UI.Wpf.Cloud.ContentLibrary;
using ContentManager.Util;

using ZalvaTro.Base;
using ZALVATRO.CloudClient.ContentLibrary;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZALVATRO.ContentManagerShared.Upload;
using ZalvaTro.UtilWpf;

using static Logging;
using FontStyle = System.Drawing.FontStyle;

namespace ContentManager.UI
{
    /// <summary>
    /// Implementing IAccessTokenContainer lets CloudViewModel pass this form as TokenContainer, so
    /// cloud requests read AccessToken from OidcContext through it.
    /// </summary>
    public class UploadDialog : Form, IAccessTokenContainer
    {
        #region Fields

        /// <summary>
        /// Created on first use by the CloudViewModel property and disposed in Dispose only if it
        /// was ever created.
        /// </summary>
        private ItemBrowseDialogViewModel _cloudViewModel;

        /// <summary>
        /// Holds the caller's location as given; _location starts equal to it and is replaced by
        /// the uploader's location in CompleteUpload.
        /// </summary>
        private DynamicUrl _originalLocation;
        private DynamicUrl _location;

        /// <summary>
        /// The active transfer objects and the temp folder are cleared together by
        /// DisposeFileHandlers; _tempFolderPath stays null until EnsureTempFolderExists creates a
        /// folder.
        /// </summary>
        private FileUploader _fileUploader;
        private DynamicUrlDownloader _downloader;
        private string _tempFolderPath;

        /// <summary>
        /// Resolved once in OnLoad; it picks the first selected protocol and prefills fields
        /// whenever the chosen protocol matches its Protocol.
        /// </summary>
        private SftpConnectionProperties _connectionPropsFromSettings;

        /// <summary>
        /// These display strings also act as keys: OnLoad, ComboBoxItemForProtocol,
        /// UploadLocalFile, the protocol change handler and CheckState all compare the selected
        /// item to them, so editing one text changes every mapping at once.
        /// </summary>
        private const string ZalvatroDriveValue = "ZALVATRO Drive";
        private const string ZalvatroCloudValue = "ZALVATRO Cloud";
        private const string ZalvatroValue = "ZALVATRO Services";
        private const string LanValue = "LAN";
        private const string SftpValue = "SFTP";
        private const string FtpValue = "FTP";

        /// <summary>
        /// _isBusy is set when Upload starts and cleared by ShowError or CompleteUpload;
        /// _isComplete is never reset, so after success the Upload button stays disabled and path
        /// edits are ignored.
        /// </summary>
        private bool _isReadOnly;
        private bool _isBusy;
        private bool _isComplete;

        #endregion

        #region Controls

        private IContainer components;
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

        #endregion

        /// <summary>
        /// Copied onto the uploaded location in CompleteUpload.
        /// </summary>
        public DeploymentBehavior DeploymentBehavior { get; set; } = DeploymentBehavior.Native;

        /// <summary>
        /// When left empty, the file browser keeps the default filter of OpenFileDialog.
        /// </summary>
        public string FileDialogFilter { get; set; } = string.Empty;

        /// <summary>
        /// Guards _location and the transfer fields, which the UI thread and worker threads both
        /// touch.
        /// </summary>
        private readonly object _lock = new object();

        /// <summary>
        /// _totalSteps is 1 for a local file and 2 when a download comes first; _currentStep moves
        /// to 2 after the download so the progress handlers can scale percentages.
        /// </summary>
        private int _totalSteps = 1;
        private int _currentStep = 1;

        public UploadDialog()
        {
            InitializeComponent();

            // The icon carrying this tooltip is shown by CheckState when the host check fails.
            _uploadToolTip.SetToolTip(_hostErrorImage, "Invalid hostname");
        }

        /// <summary>
        /// The field changes at once, but the control changes are posted with BeginInvoke when the
        /// setter runs off the UI thread, so they can land slightly later.
        /// </summary>
        public virtual bool IsReadOnly
        {
            get { return _isReadOnly; }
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
                    BeginInvoke(action);
                }
                else
                {
                    action.Invoke();
                }
            }
        }

        /// <summary>
        /// Reads Context.DataHelper.Settings, so Context must be set before the form loads; null
        /// settings count as a non-cloud database.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            var settings = Context.DataHelper.Settings;
            var settingsResolver = new SettingsResolver(settings);

            bool isZalvatroCloud = settings?.IsZalvatroCloudDatabase ?? false;

            _statusLabel.Text = string.Empty;
            _connectionPropsFromSettings = settingsResolver.UploadConnectionProps;

            // Four lists are possible: ZalvatroCloudValue and ZalvatroValue never appear together,
            // ZalvatroDriveValue appears only when ShowZalvatroDriveOption is true, and SFTP, FTP
            // and LAN always close the list.
            object[] comboBoxValues;

            if (ShowZalvatroDriveOption && isZalvatroCloud)
            {
                comboBoxValues = new object[]
                {
                    ZalvatroCloudValue,
                    ZalvatroDriveValue,
                    SftpValue,
                    FtpValue,
                    LanValue
                };
            }
            else if (isZalvatroCloud)
            {
                comboBoxValues = new object[]
                {
                    ZalvatroCloudValue,
                    SftpValue,
                    FtpValue,
                    LanValue
                };
            }
            else if (ShowZalvatroDriveOption)
            {
                comboBoxValues = new object[]
                {
                    ZalvatroDriveValue,
                    ZalvatroValue,
                    SftpValue,
                    FtpValue,
                    LanValue
                };
            }
            else
            {
                comboBoxValues = new object[]
                {
                    ZalvatroValue,
                    SftpValue,
                    FtpValue,
                    LanValue
                };
            }

            _protocolComboBox.Items.AddRange(comboBoxValues);

            // Example: settings with Protocol.Sftp on a non-cloud database without the drive
            // option give index 1. A protocol missing from the list yields -1, which Math.Max
            // raises to 0. Setting SelectedIndex fires SelectedValueChanged, which fills the
            // connection fields.
            if (_connectionPropsFromSettings != null && SftpConnectionProperties.IsValid(_connectionPropsFromSettings))
            {
                _protocolComboBox.SelectedIndex = Math.Max(ComboBoxItemForProtocol(_connectionPropsFromSettings.Protocol, comboBoxValues), 0);
            }
            else
            {
                _protocolComboBox.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Returns -1 when the protocol's label is not in this list, for example ZalvatroCloud on a
        /// non-cloud list, and 0 for any protocol not handled by the switch.
        /// </summary>
        private static int ComboBoxItemForProtocol(Protocol protocol, object[] comboBoxValues)
        {
            switch (protocol)
            {
                case Protocol.ZalvatroCloud:
                    {
                        return Array.FindIndex(comboBoxValues, x => (string)x == ZalvatroCloudValue);
                    }
                case Protocol.ZalvatroDrive:
                    {
                        return Array.FindIndex(comboBoxValues, x => (string)x == ZalvatroDriveValue);
                    }
                case Protocol.Ftp:
                    {
                        return Array.FindIndex(comboBoxValues, x => (string)x == FtpValue);
                    }
                case Protocol.ZalvatroServices:
                    {
                        return Array.FindIndex(comboBoxValues, x => (string)x == ZalvatroValue);
                    }
                case Protocol.Sftp:
                    {
                        return Array.FindIndex(comboBoxValues, x => (string)x == SftpValue);
                    }
                case Protocol.Ftpsv3:
                    {
                        return Array.FindIndex(comboBoxValues, x => (string)x == LanValue);
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// When null, UploadLocalFile uses ContentDescriptor.AllValidFileExtensions and also checks
        /// zip entries. When set, only the lowercased extension without its dot is compared, and
        /// zip contents are not inspected.
        /// </summary>
        public IEnumerable<string> ValidExtensions { get; set; }

        public bool ShowZalvatroDriveOption { get; set; }

        /// <summary>
        /// Must be set before the form loads; settings, location resolution and the cloud view
        /// model all read it.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public virtual ZalvaTro.Download.Context.IPlayerContext Context { get; set; }

        private void BrowseButton_Click(object sender, EventArgs e)
        {
            var openFileDialog = new OpenFileDialog()
            {
                CheckFileExists = true,
                CheckPathExists = true,
                Multiselect = false,
                Title = "Select File"
            };

            using (openFileDialog)
            {
                if (!string.IsNullOrEmpty(FileDialogFilter))
                {
                    openFileDialog.Filter = FileDialogFilter;
                }

                // Prefills the dialog only when the current text passes IO.IsPathValid, so a URL
                // or partial text is not handed to it.
                if (IO.IsPathValid(_pathTextBox.Text))
                {
                    openFileDialog.FileName = _pathTextBox.Text;
                }

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    _pathTextBox.Text = openFileDialog.FileName;
                    // SetNameFromPath also records the chosen path in UploadedFilePath.
                    SetNameFromPath();
                }
            }
        }

        public string AccessToken => OidcContext.Instance?.AccessToken;

        /// <summary>
        /// Built lazily from current settings, and Error is subscribed once at that point.
        /// CompanyId falls back to Guid.Empty when there are no settings.
        /// </summary>
        private ItemBrowseDialogViewModel CloudViewModel
        {
            get
            {
                if (_cloudViewModel is null)
                {
                    var databaseSettings = Context.DataHelper.Settings;
                    var settingsResolver = new SettingsResolver(databaseSettings);

                    var cloudAccessSettings = new CloudAccessSettings
                    {
                        BaseUrl = settingsResolver.ZalvatroCloudServerUrl,
                        TokenContainer = this,
                        CompanyId = databaseSettings?.ZalvatroCloudCompanyId ?? Guid.Empty
                    };

                    _cloudViewModel = new ItemBrowseDialogViewModel(true, cloudAccessSettings);
                    _cloudViewModel.ControlViewModel.Error += CloudViewModel_Error;
                }

                return _cloudViewModel;
            }
        }

        private void CloudViewModel_Error(object sender, FieldEventArgs<string> e)
        {
            MessageBox.Show(this, e.Value, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void CloudBrowseButton_Click(object sender, EventArgs e)
        {
            // The path box's Tag holds the chosen ItemViewModelBase, so the browse dialog reopens
            // on the previous selection.
            CloudViewModel.ControlViewModel.SelectedItem = _cloudPathTextBox.Tag as ItemViewModelBase;

            var dialog = new ItemBrowseDialog(CloudViewModel);
            var dialogResult = dialog.ShowDialogFromWinForms(this);

            // ShowDialogFromWinForms returns a nullable bool; only an explicit true accepts the
            // new selection.
            if (dialogResult.HasValue && dialogResult.Value)
            {
                var selectedItem = CloudViewModel.ControlViewModel.SelectedItem;

                _cloudPathTextBox.Text = selectedItem?.FullName;
                _cloudPathTextBox.Tag = selectedItem;
            }
        }

        /// <summary>
        /// The setter also goes through the private ResourceLocation setter, which rewrites the
        /// path box and may fill the name.
        /// </summary>
        public DynamicUrl OriginalResourceLocation
        {
            get
            {
                return _originalLocation;
            }

            set
            {
                _originalLocation = value;
                ResourceLocation = value;
            }
        }

        /// <summary>
        /// Both accessors lock _lock because the Task.Run worker in UploadButton_Click reads this
        /// property. The setter writes a control, so it has to run on the UI thread.
        /// </summary>
        public DynamicUrl ResourceLocation
        {
            get
            {
                lock (_lock)
                {
                    return _location;
                }
            }

            private set
            {
                lock (_lock)
                {
                    _location = value;
                    // Setting Text raises TextChanged, which routes to PathTextBox_Leave and reads
                    // this property again on the same thread; Monitor locks are reentrant, so that
                    // nested read does not block.
                    _pathTextBox.Text = _location.ToString();

                    if (_location.IsFile(Context))
                    {
                        SetNameFromPath();
                    }
                }
            }
        }

        /// <summary>
        /// Set only by SetNameFromPath to the path box text; the upload does not change it.
        /// </summary>
        public string UploadedFilePath { get; private set; }

        /// <summary>
        /// Wired to TextChanged, Leave and MouseLeave of the path box. It rebuilds ResourceLocation
        /// only when the text differs from the resolved location and no upload has completed, then
        /// re-evaluates the controls.
        /// </summary>
        private void PathTextBox_Leave(object sender, EventArgs e)
        {
            if (!_isComplete && _pathTextBox.Text != ResourceLocation.GetResolved(Context).ToString())
            {
                ResourceLocation = new DynamicUrl(_pathTextBox.Text);
            }

            OnStateChanged();
        }

        private void SetNameFromPath()
        {
            if (!string.IsNullOrWhiteSpace(_pathTextBox.Text))
            {
                // Example: "C:\media\spring_promo.mp4" gives the name "spring promo.mp4";
                // underscores become spaces and the extension is kept.
                string name = Path.GetFileName(_pathTextBox.Text);
                _nameTextBox.Text = name.Replace('_', ' ');
            }

            UploadedFilePath = _pathTextBox.Text;
        }

        private void TextBox_TextChanged(object sender, EventArgs e)
        {
            OnStateChanged();
        }

        private void OnStateChanged()
        {
            CheckState();
        }

        /// <summary>
        /// Locks every input, then branches. A local file is uploaded on a thread-pool thread. Any
        /// other location is downloaded first, and Downloader_Completed continues into
        /// UploadLocalFile.
        /// </summary>
        private void UploadButton_Click(object sender, EventArgs e)
        {
            _uploadButton.Enabled = false;
            _isBusy = true;

            // Releases any uploader, downloader and temp folder left from an earlier failed
            // attempt, so the new attempt starts with none.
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

            if (ResourceLocation.IsFile(Context))
            {
                _totalSteps = 1;

                Task.Run(() =>
                {
                    // ResourceLocation is read inside the worker, under _lock.
                    UploadLocalFile(ResourceLocation.GetResolved(Context).Path);
                });
            }
            else
            {
                _statusLabel.Text = "Downloading remote file.";
                _totalSteps = 2;

                _downloader = new DynamicUrlDownloader(ResourceLocation, Context, Signage.Settings.DownloadService);
                _downloader.FatalError += Downloader_FatalError;
                _downloader.Progress += Downloader_Progress;
                _downloader.Completed += Downloader_Completed;

                // Not awaited; the outcome arrives only through the Completed, FatalError and
                // Progress events subscribed above.
                _downloader.ExecuteAsync();
            }
        }

        private void Downloader_Progress(object sender, DynamicUrlDownloaderProgressEventArgs e)
        {
            // Example: during the download (step 1 of 2) at 60% the bar shows 30; during the later
            // upload (step 2 of 2) at 60% it shows 60; a local upload (step 1 of 1) at 60% shows
            // 60.
            var progress = (int)((_currentStep / (float)_totalSteps) * e.PercentComplete);

            UpdateProgressBar(progress);
        }

        /// <summary>
        /// An empty TempPath means the downloader could not handle this location. Otherwise the
        /// stream is written into the temp folder under a name built from the Name box, the step
        /// advances, and the upload starts.
        /// </summary>
        private void Downloader_Completed(object sender, FieldEventArgs<DynamicUrlDownloadResult> e)
        {
            DynamicUrlDownloadResult downloadResult = e.Value;

            if (string.IsNullOrEmpty(downloadResult.TempPath))
            {
                ShowError(new NotSupportedException("The current location is not supported for upload."));
                return;
            }

            try
            {
                EnsureTempFolderExists();
            }
            catch(Exception ex)
            {
                ShowError(ex);
                return;
            }

            // Default local name from the download result, used as is when the Name box is blank
            // or no extension can be found.
            var file = downloadResult.LocalFileName(_tempFolderPath);

            var name = IO.CleanFileName(_nameTextBox.Text);

            // Example: if the cleaned name is "Promo Loop", the file has no extension and the MIME
            // type maps to "mp4", the file becomes "Promo Loop.mp4"; TrimStart accepts extensions
            // given with or without a dot.
            if(!string.IsNullOrWhiteSpace(name))
            {
                string ext = Path.GetExtension(file);

                if (string.IsNullOrWhiteSpace(ext))
                {
                    ext = MimeType.Extension(downloadResult.MimeType).FirstOrDefault();
                }

                if(!string.IsNullOrWhiteSpace(ext))
                {
                    file = Path.ChangeExtension(name, "." + ext.TrimStart('.'));
                }
            }

            // FileMode.Create replaces any file of the same name already in the temp folder.
            var fullPath = Path.Combine(_tempFolderPath, file);

            using (var fs = new FileStream(fullPath, FileMode.Create, FileAccess.Write))
            {
                downloadResult.Stream.CopyTo(fs);
            }

            // Moves progress scaling to the upload step before the upload begins.
            _currentStep++;

            UploadLocalFile(fullPath);
        }

        private void Downloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            ShowError(e.Value);
        }

        /// <summary>
        /// Returns false at the first entry whose extension, without its dot, is not in the list,
        /// and on any exception while opening or reading the archive. Entry extensions keep their
        /// case, and an entry with no extension, such as a folder entry, is checked as an empty
        /// string.
        /// </summary>
        private static bool CheckZipExtensions(string zipPath, string[] validExtensions)
        {
            bool filesValid = true;

            try
            {
                using (var archive = ZipFile.Open(zipPath, ZipArchiveMode.Read))
                {
                    foreach (var entry in archive.Entries)
                    {
                        string extension = Path.GetExtension(entry.FullName);

                        extension = extension.TrimStart('.');

                        if (!validExtensions.Contains(extension))
                        {
                            filesValid = false;
                            break;
                        }
                    }
                }
            }
            catch
            {
                filesValid = false;
            }

            return filesValid;
        }

        /// <summary>
        /// Uses Invoke for the status label, protocol box and progress bar, so it can be called
        /// from a worker thread. It validates the extension, maps the selected label to a Protocol,
        /// renames a local file for cloud uploads, builds the connection properties and starts the
        /// uploader.
        /// </summary>
        private void UploadLocalFile(string localFile)
        {
            try
            {
                _statusLabel.Invoke(new Action(() =>
                {
                    _statusLabel.Text = "Upload in progress.";
                }));

                // Example: "Clip.MP4" gives "mp4", which is then compared with the allowed
                // extensions.
                string ext = Path.GetExtension(localFile).ToLower();

                ext = ext.TrimStart('.');

                // Each rejection resets the bar and calls DisposeFileHandlers, which also deletes
                // the temp folder and any downloaded copy in it, before reporting the error.
                if (ValidExtensions == null)
                {
                    var validExts = ContentDescriptor.AllValidFileExtensions();

                    if (ext == "zip")
                    {
                        if (!CheckZipExtensions(localFile, validExts))
                        {
                            UpdateProgressBar(0);

                            DisposeFileHandlers();

                            ShowError(new Exception("File type is not accepted"));
                            return;
                        }
                    }
                    else
                    {
                        if (!validExts.Contains(ext))
                        {
                            UpdateProgressBar(0);

                            DisposeFileHandlers();

                            ShowError(new Exception("File type is not accepted"));
                            return;
                        }
                    }
                }
                else
                {
                    if (!ValidExtensions.Contains(ext))
                    {
                        UpdateProgressBar(0);

                        DisposeFileHandlers();

                        ShowError(new Exception("File type is not accepted"));
                        return;
                    }
                }

                var settings = Context.DataHelper.Settings;
                var settingsResolver = new SettingsResolver(settings);

                // Stays Ftp if the selected label matches none of the constants in the switch
                // below.
                string protocolText = Protocol.Ftp.ToString();

                // Invoke blocks the worker until the UI thread has read the selection.
                _protocolComboBox.Invoke((Action)(() =>
                {
                    protocolText = _protocolComboBox.SelectedItem as string;
                }));

                Protocol protocol = Protocol.Ftp;

                switch (protocolText)
                {
                    case ZalvatroValue:
                        {
                            protocol = Protocol.ZalvatroServices;
                            break;
                        }
                    case FtpValue:
                        {
                            protocol = Protocol.Ftp;
                            break;
                        }
                    case SftpValue:
                        {
                            protocol = Protocol.Sftp;
                            break;
                        }
                    case LanValue:
                        {
                            protocol = Protocol.Ftpsv3;
                            break;
                        }
                    case ZalvatroDriveValue:
                        {
                            protocol = Protocol.ZalvatroDrive;
                            break;
                        }
                    case ZalvatroCloudValue:
                        {
                            protocol = Protocol.ZalvatroCloud;
                            break;
                        }
                }

                // Applies only when no temp folder exists yet, that is, a local-file upload,
                // because a downloaded file has already been named from the Name box. Example:
                // name "Promo Loop" with ext "mp4" becomes "<temp>\Promo Loop.mp4"; a name with a
                // dot such as "v1.2" becomes "v1.mp4", because ChangeExtension replaces the text
                // after the last dot.
                if (protocol == Protocol.ZalvatroCloud &&
                    !string.IsNullOrWhiteSpace(_nameTextBox.Text) &&
                    string.IsNullOrEmpty(_tempFolderPath))
                {
                    // The current style is saved so that the finally block can restore it after
                    // the marquee shown during the copy.
                    var progressStyle = _progressBar.Style;

                    _progressBar.Invoke((Action)(() =>
                    {
                        _progressBar.Style = ProgressBarStyle.Marquee;
                    }));

                    try
                    {
                        EnsureTempFolderExists();

                        var fileName = Path.Combine(_tempFolderPath, IO.CleanFileName(_nameTextBox.Text));
                        fileName = Path.ChangeExtension(fileName, "." + ext);

                        // File.Copy without overwrite throws if the target exists; the catch below
                        // reports it.
                        File.Copy(localFile, fileName);

                        // If the dialog was disposed while copying, the folder holding the copy is
                        // deleted directly, since the form's own cleanup may already have run.
                        if(IsDisposed)
                        {
                            DeleteTempFolder(Path.GetDirectoryName(fileName));
                            return;
                        }

                        localFile = fileName;
                    }
                    catch(Exception ex)
                    {
                        ShowError(ex);
                        return;
                    }
                    finally
                    {
                        if (!IsDisposed)
                        {
                            _progressBar.Invoke((Action)(() =>
                            {
                                _progressBar.Style = progressStyle;
                            }));
                        }
                    }
                }

                var file = new LocalFile(localFile);

                // The Host box is used only for protocols other than Drive and Cloud; those two
                // take their server URL from settings through GetHostnameForProtocol.
                var connectionProps = new SftpConnectionProperties
                {
                    Protocol = protocol,
                    Username = _userTextBox.Text,
                    Password = _passwordTextBox.Text,
                    Hostname = GetHostnameForProtocol(protocol, settingsResolver),
                    Path = _remotePathTextBox.Text
                };

                // The port box mask "99999" allows up to five optional digits; when it is blank,
                // TryParse fails and Port keeps its default.
                if (int.TryParse(_portTextBox.Text, out int port))
                {
                    connectionProps.Port = port;
                }

                var cloudCompanyId = settings?.ZalvatroCloudCompanyId ?? Guid.Empty;

                // For cloud uploads the remote path is replaced by the selected item's ItemId,
                // which is null when nothing is selected.
                if (protocol == Protocol.ZalvatroCloud)
                {
                    connectionProps.Path = (_cloudPathTextBox.Tag as ItemViewModelBase)?.ItemId;
                }

                // The form's hash code is passed as an identifier string. The uploaded name is the
                // file-name part of the local path, which for cloud uploads is already the renamed
                // copy.
                _fileUploader = UploaderFactory.CreateUploader(
                    connectionProps,
                    GetHashCode().ToString(),
                    file,
                    Path.GetFileName(file.FileName),
                    _descriptionTextBox.Text,
                    UiUtil.ZalvatroDriveInstanceName,
                    cloudCompanyId,
                    ((IDownloadService)Signage.Settings.DownloadService).DownloadContext);

                _fileUploader.Progress += FileUploader_Progress;
                _fileUploader.Error += FileUploader_Error;
                _fileUploader.Complete += FileUploader_Complete;

                // Not awaited; the outcome arrives through the Complete and Error events.
                _fileUploader.UploadAsync();
            }
            catch (Exception ex)
            {
                Logger.Error("Error while uploading file.", ex);
                ShowError(ex);
            }
        }

        /// <summary>
        /// Creates one randomly named folder under the system temp path and reuses it until
        /// DisposeFileHandlers clears the field.
        /// </summary>
        private void EnsureTempFolderExists()
        {
            if (string.IsNullOrEmpty(_tempFolderPath))
            {
                _tempFolderPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

                Directory.CreateDirectory(_tempFolderPath);
            }
        }

        private string GetHostnameForProtocol(Protocol protocol, ISettingsResolver settingsResolver)
        {
            switch (protocol)
            {
                case Protocol.ZalvatroDrive:
                    {
                        return settingsResolver.ZalvatroDriveServerUrl;
                    }
                case Protocol.ZalvatroCloud:
                    {
                        return settingsResolver.ZalvatroCloudServerUrl;
                    }
                default:
                    {
                        return _hostTextBox.Text;
                    }
            }
        }

        /// <summary>
        /// Uses the same step scaling as Downloader_Progress.
        /// </summary>
        private void FileUploader_Progress(object sender, ProgressEventArgs e)
        {
            var progress = (int)((_currentStep / (float)_totalSteps) * e.Progress);

            UpdateProgressBar(progress);
        }

        private void FileUploader_Complete(object sender, EventArgs e)
        {
            CompleteUpload();
        }

        /// <summary>
        /// The bar is reset and the handlers and temp folder are released before the error shows,
        /// so a retry starts with none of them.
        /// </summary>
        private void FileUploader_Error(object sender, FatalErrorEventArgs e)
        {
            UpdateProgressBar(0);

            DisposeFileHandlers();

            ShowError(e.Exception);
        }

        /// <summary>
        /// Posts itself to the UI thread when needed. ProgressBar.Value throws outside
        /// Minimum..Maximum (0..100 by default), and scaled values stay inside that range while the
        /// reported percentage does.
        /// </summary>
        private void UpdateProgressBar(int progress)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action<int>)UpdateProgressBar, progress);
                return;
            }

            _progressBar.Value = progress;
        }

        /// <summary>
        /// Runs on the UI thread. It clears _isBusy, re-enables Upload, keeps OK disabled, and
        /// unlocks the inputs only after the modal message box is closed. HTTP 413 gets a "too
        /// large" message; every other error shows its own message.
        /// </summary>
        private void ShowError(Exception ex)
        {
            if (InvokeRequired)
            {
                BeginInvoke((Action<Exception>)ShowError, ex);
                return;
            }

            _isBusy = false;
            _uploadButton.Enabled = true;
            _okButton.Enabled = false;
            _statusLabel.Text = string.Empty;

            string message;

            if (ex is BasicHttpResponseException httpEx)
            {
                if (httpEx.StatusCode == HttpStatusCode.RequestEntityTooLarge)
                {
                    message = "Error while uploading file: file is too large.";
                }
                else
                {
                    message = "Error while uploading file: \"" + ex.Message + "\".";
                }
            }
            else
            {
                message = "Error while uploading file: \"" + ex.Message + "\".";
            }

            MessageBox.Show(message, "Error Uploading File", MessageBoxButtons.OK, MessageBoxIcon.Error);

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
        /// Reads _fileUploader, so it must run before DisposeFileHandlers clears that field. The
        /// uploader's Location becomes the result, stamped with DeploymentBehavior, and OK is
        /// enabled.
        /// </summary>
        private void CompleteUpload()
        {
            if(InvokeRequired)
            {
                BeginInvoke((Action)CompleteUpload);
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
        /// Acts only when the dialog is closing with Cancel and an uploader exists; after an error
        /// the uploader has been cleared, so Cancel then closes without asking. After success it
        /// calls DeleteRemote. Mid-upload it asks first: No keeps the form open, Yes calls
        /// CancelUpload.
        /// </summary>
        private void UploadDialog_FormClosing(object sender, FormClosingEventArgs e)
        {
            bool cancel;

            lock (_lock)
            {
                cancel = DialogResult == DialogResult.Cancel && _fileUploader != null;
            }

            if (cancel)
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
                    var result = MessageBox.Show(
                        "A file upload is in progress. Are you sure you wish to cancel?",
                        "Upload in Progress",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Warning);

                    e.Cancel = result == DialogResult.No;

                    if (result == DialogResult.Yes)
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
        /// The fields are swapped into locals under the lock and released outside it, so Dispose
        /// and the event detaching never run while holding _lock. The temp folder is deleted last,
        /// after both transfer objects are disposed.
        /// </summary>
        private void DisposeFileHandlers()
        {
            FileUploader uploader;
            DynamicUrlDownloader downloader;
            string tempPath;

            lock (_lock)
            {
                uploader = _fileUploader;
                downloader = _downloader;
                tempPath = _tempFolderPath;

                _fileUploader = null;
                _downloader = null;
                _tempFolderPath = null;
            }

            if (uploader != null)
            {
                uploader.Progress -= FileUploader_Progress;
                uploader.Error -= FileUploader_Error;
                uploader.Complete -= FileUploader_Complete;
                uploader.Dispose();
            }

            if (downloader != null)
            {
                downloader.FatalError -= Downloader_FatalError;
                downloader.Completed -= Downloader_Completed;
                downloader.Dispose();
            }

            DeleteTempFolder(tempPath);
        }

        /// <summary>
        /// A null path does nothing. Deletion is recursive, and a failure is logged as a warning
        /// instead of being thrown.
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

        /// <summary>
        /// Also releases the transfer objects and temp folder, and the cloud view model if it was
        /// created.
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
        /// An async void event handler. FTP and SFTP get default ports 21 and 22; the port box
        /// always takes this default, never a port from settings. Drive uses its credentials from
        /// settings; other protocols reuse the settings connection only when it is valid and has
        /// the same protocol.
        /// </summary>
        private async void ProtocolComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            var settingsResolver = new SettingsResolver(Context.DataHelper.Settings);

            string port = string.Empty;
            Protocol protocol = Protocol.Ftp;

            switch (_protocolComboBox.SelectedItem as string)
            {
                case ZalvatroValue:
                    protocol = Protocol.ZalvatroServices;
                    break;
                case ZalvatroDriveValue:
                    protocol = Protocol.ZalvatroDrive;
                    break;
                case ZalvatroCloudValue:
                    protocol = Protocol.ZalvatroCloud;
                    break;
                case FtpValue:
                    protocol = Protocol.Ftp;
                    port = "21";
                    break;
                case SftpValue:
                    protocol = Protocol.Sftp;
                    port = "22";
                    break;
                case LanValue:
                    protocol = Protocol.Ftpsv3;
                    break;
            }

            var connectionProps = new SftpConnectionProperties { Protocol = protocol };

            if (protocol == Protocol.ZalvatroDrive)
            {
                connectionProps.Hostname = settingsResolver.ZalvatroDriveServerUrl;
                connectionProps.Username = settingsResolver.ZalvatroDriveUserName ?? string.Empty;
                connectionProps.Password = settingsResolver.ZalvatroDrivePassword ?? string.Empty;
            }
            else if (SftpConnectionProperties.IsValid(_connectionPropsFromSettings) && _connectionPropsFromSettings.Protocol == protocol)
            {
                connectionProps = _connectionPropsFromSettings;
            }

            _hostTextBox.Text = connectionProps.Hostname;
            _portTextBox.Text = port;
            _userTextBox.Text = connectionProps.Username;
            _passwordTextBox.Text = connectionProps.Password;
            // For cloud uploads, Path holds an item id, so it is kept out of the remote path box.
            _remotePathTextBox.Text = protocol == Protocol.ZalvatroCloud ? string.Empty : connectionProps.Path;

            _cloudPathTextBox.Text = string.Empty;
            _cloudPathTextBox.Tag = null;

            // The settings path is used as the cloud item id to preselect an item; if none is
            // found, the cloud path box stays empty.
            if (protocol == Protocol.ZalvatroCloud)
            {
                var metadata = new ItemMetadata
                {
                    ItemType = ZALVATRO.CloudClient.ContentLibrary.ItemType.Instance,
                    ItemId = connectionProps.Path
                };

                var item = await CloudViewModel.ControlViewModel.SelectItemAsync(metadata);

                if (item != null)
                {
                    _cloudPathTextBox.Text = item.FullName;
                    _cloudPathTextBox.Tag = item;
                }
            }

            // Runs after the await, so the control states are set once the cloud lookup has
            // finished.
            CheckState();
        }

        /// <summary>
        /// Drive and Cloud enable Name; Host is enabled for Services, SFTP and FTP; Port for SFTP
        /// and FTP; User and Password for everything except Drive and Cloud. For Cloud, the cloud
        /// path panel, which sits at the same position, replaces the remote path box.
        /// </summary>
        private void CheckState()
        {
            var selectedItem = _protocolComboBox.SelectedItem as string;

            _nameTextBox.Enabled = (selectedItem == ZalvatroDriveValue || selectedItem == ZalvatroCloudValue);
            _descriptionTextBox.Enabled = (_nameTextBox.Enabled || selectedItem == ZalvatroCloudValue);

            _hostTextBox.Enabled =
                (selectedItem == ZalvatroValue || selectedItem == SftpValue || selectedItem == FtpValue);

            _portTextBox.Enabled =
                (selectedItem == SftpValue || selectedItem == FtpValue);

            _userTextBox.Enabled =
                (selectedItem != ZalvatroDriveValue && selectedItem != ZalvatroCloudValue);

            _passwordTextBox.Enabled =
                (selectedItem != ZalvatroDriveValue && selectedItem != ZalvatroCloudValue);

            _remotePathTextBox.Enabled = 
                (selectedItem == ZalvatroValue || selectedItem == SftpValue || selectedItem == FtpValue || selectedItem == LanValue);

            _remotePathTextBox.Visible = (selectedItem != ZalvatroCloudValue);
            _cloudPathPanel.Visible = (selectedItem == ZalvatroCloudValue);

            // A non-file location is accepted as is; a file location needs a valid resolved path.
            bool valid = (!ResourceLocation.IsFile(Context) || IO.IsPathValid(ResourceLocation.GetResolved(Context).Path));

            bool hostValid = true;

            // Drive and Cloud need nothing beyond a valid location. Services needs a host that
            // IsHostedZalvatroServices rejects; FTP and SFTP need a host and a user; LAN needs a
            // remote path.
            switch (selectedItem)
            {
                case ZalvatroValue:
                    {
                        hostValid = !IsHostedZalvatroServices(_hostTextBox.Text);
                        valid = valid &&
                                (!string.IsNullOrWhiteSpace(_hostTextBox.Text) && hostValid);
                        break;
                    }
                case FtpValue:
                    {
                        valid = valid &&
                                (!string.IsNullOrWhiteSpace(_hostTextBox.Text) &&
                                 !string.IsNullOrWhiteSpace(_userTextBox.Text));
                        break;
                    }
                case SftpValue:
                    {
                        valid = valid &&
                                (!string.IsNullOrWhiteSpace(_hostTextBox.Text) &&
                                 !string.IsNullOrWhiteSpace(_userTextBox.Text));
                        break;
                    }
                case LanValue:
                    {
                        valid = valid &&
                                (!string.IsNullOrWhiteSpace(_remotePathTextBox.Text));
                        break;
                    }
            }

            // Upload is allowed only while nothing has completed, no transfer is running and the
            // inputs pass the checks above.
            _uploadButton.Enabled = (!_isComplete && !_isBusy && valid);

            _hostErrorImage.Visible = !hostValid;
        }

        /// <summary>
        /// Blank input returns false. Otherwise the host is lowercased and matched as a substring
        /// against the listed fragments, so a match in any letter case returns true and blocks the
        /// Services option in CheckState.
        /// </summary>
        internal static bool IsHostedZalvatroServices(string hostName)
        {
            if (string.IsNullOrWhiteSpace(hostName))
            {
                return false;
            }

            hostName = hostName.ToLowerInvariant();

            return hostName.Contains("signage-cloud.example") ||
                   hostName.Contains("vendor-interactive.example") ||
                   hostName.Contains("vendor.example") ||
                   hostName.Contains("vendortest.example");
        }

        /// <summary>
        /// Builds the controls and their layout and wires the events. Text change, Leave and
        /// MouseLeave of the path box go to PathTextBox_Leave; Name, User, Host and Remote path go
        /// to TextBox_TextChanged, while edits to Description, Password and Port do not re-run
        /// CheckState. OK is the AcceptButton and starts disabled; Cancel is the CancelButton, so
        /// Esc closes the form through the FormClosing check.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this._sourceLabel = new Label();
            this._destinationLabel = new Label();
            this._cancelButton = new Button();
            this._okButton = new Button();
            this._pathTextBox = new TextBox();
            this._fileLabel = new Label();
            this._browseButton = new Button();
            this._nameLabel = new Label();
            this._descriptionLabel = new Label();
            this._nameTextBox = new TextBox();
            this._descriptionTextBox = new TextBox();
            this._progressBar = new ProgressBar();
            this._uploadButton = new Button();
            this._userLabel = new Label();
            this._userTextBox = new TextBox();
            this._passwordLabel = new Label();
            this._passwordTextBox = new TextBox();
            this._protocolLabel = new Label();
            this._statusLabel = new Label();
            this._protocolComboBox = new ComboBox();
            this._portLabel = new Label();
            this._remotPathLabel = new Label();
            this._hostNameLabel = new Label();
            this._remotePathTextBox = new TextBox();
            this._hostTextBox = new TextBox();
            this._portTextBox = new MaskedTextBox();
            this._cloudPathPanel = new Panel();
            this._cloudPathTextBox = new TextBox();
            this._cloudBrowseButton = new Button();
            this._hostErrorImage = new PictureBox();
            this._uploadToolTip = new ToolTip(this.components);
            this._cloudPathPanel.SuspendLayout();
            ((ISupportInitialize)this._hostErrorImage).BeginInit();
            this.SuspendLayout();
            // 
            // _sourceLabel
            // 
            this._sourceLabel.AutoSize = true;
            this._sourceLabel.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this._sourceLabel.Location = new Point(13, 13);
            this._sourceLabel.Name = "_sourceLabel";
            this._sourceLabel.Size = new Size(57, 16);
            this._sourceLabel.TabIndex = 0;
            this._sourceLabel.Text = "Source";
            // 
            // _destinationLabel
            // 
            this._destinationLabel.AutoSize = true;
            this._destinationLabel.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this._destinationLabel.Location = new Point(13, 87);
            this._destinationLabel.Name = "_destinationLabel";
            this._destinationLabel.Size = new Size(86, 16);
            this._destinationLabel.TabIndex = 4;
            this._destinationLabel.Text = "Destination";
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._cancelButton.DialogResult = DialogResult.Cancel;
            this._cancelButton.Location = new Point(315, 420);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new Size(75, 23);
            this._cancelButton.TabIndex = 28;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            this._okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._okButton.DialogResult = DialogResult.OK;
            this._okButton.Enabled = false;
            this._okButton.Location = new Point(234, 420);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new Size(75, 23);
            this._okButton.TabIndex = 27;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _pathTextBox
            // 
            this._pathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._pathTextBox.Location = new Point(73, 38);
            this._pathTextBox.Margin = new Padding(2);
            this._pathTextBox.Name = "_pathTextBox";
            this._pathTextBox.Size = new Size(286, 20);
            this._pathTextBox.TabIndex = 2;
            this._pathTextBox.TextChanged += new EventHandler(this.PathTextBox_Leave);
            this._pathTextBox.Leave += new EventHandler(this.PathTextBox_Leave);
            this._pathTextBox.MouseLeave += new EventHandler(this.PathTextBox_Leave);
            // 
            // _fileLabel
            // 
            this._fileLabel.AutoSize = true;
            this._fileLabel.Location = new Point(13, 41);
            this._fileLabel.Margin = new Padding(2, 0, 2, 0);
            this._fileLabel.Name = "_fileLabel";
            this._fileLabel.Size = new Size(51, 13);
            this._fileLabel.TabIndex = 1;
            this._fileLabel.Text = "&Location:";
            // 
            // _browseButton
            // 
            this._browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._browseButton.Location = new Point(363, 37);
            this._browseButton.Margin = new Padding(2);
            this._browseButton.Name = "_browseButton";
            this._browseButton.Size = new Size(27, 20);
            this._browseButton.TabIndex = 3;
            this._browseButton.Text = "...";
            this._browseButton.UseVisualStyleBackColor = true;
            this._browseButton.Click += new EventHandler(this.BrowseButton_Click);
            // 
            // _nameLabel
            // 
            this._nameLabel.AutoSize = true;
            this._nameLabel.Location = new Point(13, 146);
            this._nameLabel.Margin = new Padding(2, 0, 2, 0);
            this._nameLabel.Name = "_nameLabel";
            this._nameLabel.Size = new Size(38, 13);
            this._nameLabel.TabIndex = 7;
            this._nameLabel.Text = "&Name:";
            // 
            // _descriptionLabel
            // 
            this._descriptionLabel.AutoSize = true;
            this._descriptionLabel.Location = new Point(13, 170);
            this._descriptionLabel.Margin = new Padding(2, 0, 2, 0);
            this._descriptionLabel.Name = "_descriptionLabel";
            this._descriptionLabel.Size = new Size(63, 13);
            this._descriptionLabel.TabIndex = 9;
            this._descriptionLabel.Text = "&Description:";
            // 
            // _nameTextBox
            // 
            this._nameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._nameTextBox.Location = new Point(73, 143);
            this._nameTextBox.Margin = new Padding(2);
            this._nameTextBox.Name = "_nameTextBox";
            this._nameTextBox.Size = new Size(317, 20);
            this._nameTextBox.TabIndex = 8;
            this._nameTextBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
            // 
            // _descriptionTextBox
            // 
            this._descriptionTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._descriptionTextBox.Location = new Point(73, 167);
            this._descriptionTextBox.Margin = new Padding(2);
            this._descriptionTextBox.Name = "_descriptionTextBox";
            this._descriptionTextBox.Size = new Size(317, 20);
            this._descriptionTextBox.TabIndex = 10;
            // 
            // _progressBar
            // 
            this._progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._progressBar.Location = new Point(16, 378);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new Size(374, 23);
            this._progressBar.TabIndex = 25;
            // 
            // _uploadButton
            // 
            this._uploadButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this._uploadButton.Enabled = false;
            this._uploadButton.Location = new Point(153, 420);
            this._uploadButton.Name = "_uploadButton";
            this._uploadButton.Size = new Size(75, 23);
            this._uploadButton.TabIndex = 26;
            this._uploadButton.Text = "&Upload";
            this._uploadButton.UseVisualStyleBackColor = true;
            this._uploadButton.Click += new EventHandler(this.UploadButton_Click);
            // 
            // _userLabel
            // 
            this._userLabel.AutoSize = true;
            this._userLabel.Location = new Point(13, 195);
            this._userLabel.Margin = new Padding(2, 0, 2, 0);
            this._userLabel.Name = "_userLabel";
            this._userLabel.Size = new Size(61, 13);
            this._userLabel.TabIndex = 12;
            this._userLabel.Text = "U&ser name:";
            // 
            // _userTextBox
            // 
            this._userTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._userTextBox.Location = new Point(73, 192);
            this._userTextBox.Margin = new Padding(2);
            this._userTextBox.Name = "_userTextBox";
            this._userTextBox.Size = new Size(317, 20);
            this._userTextBox.TabIndex = 13;
            this._userTextBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
            // 
            // _passwordLabel
            // 
            this._passwordLabel.AutoSize = true;
            this._passwordLabel.Location = new Point(13, 219);
            this._passwordLabel.Margin = new Padding(2, 0, 2, 0);
            this._passwordLabel.Name = "_passwordLabel";
            this._passwordLabel.Size = new Size(56, 13);
            this._passwordLabel.TabIndex = 14;
            this._passwordLabel.Text = "Pa&ssword:";
            // 
            // _passwordTextBox
            // 
            this._passwordTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._passwordTextBox.Location = new Point(73, 216);
            this._passwordTextBox.Margin = new Padding(2);
            this._passwordTextBox.Name = "_passwordTextBox";
            this._passwordTextBox.Size = new Size(317, 20);
            this._passwordTextBox.TabIndex = 15;
            this._passwordTextBox.UseSystemPasswordChar = true;
            // 
            // _protocolLabel
            // 
            this._protocolLabel.AutoSize = true;
            this._protocolLabel.Location = new Point(13, 120);
            this._protocolLabel.Margin = new Padding(2, 0, 2, 0);
            this._protocolLabel.Name = "_protocolLabel";
            this._protocolLabel.Size = new Size(49, 13);
            this._protocolLabel.TabIndex = 5;
            this._protocolLabel.Text = "&Protocol:";
            // 
            // _statusLabel
            // 
            this._statusLabel.AutoSize = true;
            this._statusLabel.Location = new Point(13, 351);
            this._statusLabel.Margin = new Padding(2, 0, 2, 0);
            this._statusLabel.Name = "_statusLabel";
            this._statusLabel.Size = new Size(49, 13);
            this._statusLabel.TabIndex = 24;
            this._statusLabel.Text = "<Status>";
            // 
            // _protocolComboBox
            // 
            this._protocolComboBox.FormattingEnabled = true;
            this._protocolComboBox.Location = new Point(73, 117);
            this._protocolComboBox.Name = "_protocolComboBox";
            this._protocolComboBox.Size = new Size(192, 21);
            this._protocolComboBox.TabIndex = 6;
            this._protocolComboBox.SelectedValueChanged += new EventHandler(this.ProtocolComboBox_SelectedValueChanged);
            // 
            // _portLabel
            // 
            this._portLabel.AutoSize = true;
            this._portLabel.Location = new Point(13, 266);
            this._portLabel.Margin = new Padding(2, 0, 2, 0);
            this._portLabel.Name = "_portLabel";
            this._portLabel.Size = new Size(29, 13);
            this._portLabel.TabIndex = 18;
            this._portLabel.Text = "P&ort:";
            // 
            // _remotPathLabel
            // 
            this._remotPathLabel.AutoSize = true;
            this._remotPathLabel.Location = new Point(13, 291);
            this._remotPathLabel.Margin = new Padding(2, 0, 2, 0);
            this._remotPathLabel.Name = "_remotPathLabel";
            this._remotPathLabel.Size = new Size(32, 13);
            this._remotPathLabel.TabIndex = 20;
            this._remotPathLabel.Text = "P&ath:";
            // 
            // _hostNameLabel
            // 
            this._hostNameLabel.AutoSize = true;
            this._hostNameLabel.Location = new Point(13, 243);
            this._hostNameLabel.Margin = new Padding(2, 0, 2, 0);
            this._hostNameLabel.Name = "_hostNameLabel";
            this._hostNameLabel.Size = new Size(32, 13);
            this._hostNameLabel.TabIndex = 16;
            this._hostNameLabel.Text = "&Host:";
            // 
            // _remotePathTextBox
            // 
            this._remotePathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._remotePathTextBox.Location = new Point(73, 288);
            this._remotePathTextBox.Margin = new Padding(2);
            this._remotePathTextBox.Name = "_remotePathTextBox";
            this._remotePathTextBox.Size = new Size(317, 20);
            this._remotePathTextBox.TabIndex = 21;
            this._remotePathTextBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
            // 
            // _hostTextBox
            // 
            this._hostTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._hostTextBox.Location = new Point(73, 240);
            this._hostTextBox.Margin = new Padding(2);
            this._hostTextBox.Name = "_hostTextBox";
            this._hostTextBox.Size = new Size(317, 20);
            this._hostTextBox.TabIndex = 17;
            this._hostTextBox.TextChanged += new EventHandler(this.TextBox_TextChanged);
            // 
            // _portTextBox
            // 
            this._portTextBox.HidePromptOnLeave = true;
            this._portTextBox.InsertKeyMode = InsertKeyMode.Insert;
            this._portTextBox.Location = new Point(73, 264);
            this._portTextBox.Mask = "99999";
            this._portTextBox.Name = "_portTextBox";
            this._portTextBox.PromptChar = ' ';
            this._portTextBox.Size = new Size(78, 20);
            this._portTextBox.TabIndex = 19;
            // 
            // _cloudPathPanel
            // 
            this._cloudPathPanel.Controls.Add(this._cloudPathTextBox);
            this._cloudPathPanel.Controls.Add(this._cloudBrowseButton);
            this._cloudPathPanel.Location = new Point(73, 288);
            this._cloudPathPanel.Name = "_cloudPathPanel";
            this._cloudPathPanel.Size = new Size(317, 20);
            this._cloudPathPanel.TabIndex = 22;
            // 
            // _cloudPathTextBox
            // 
            this._cloudPathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this._cloudPathTextBox.Enabled = false;
            this._cloudPathTextBox.Location = new Point(0, 0);
            this._cloudPathTextBox.Margin = new Padding(0);
            this._cloudPathTextBox.Name = "_cloudPathTextBox";
            this._cloudPathTextBox.Size = new Size(286, 20);
            this._cloudPathTextBox.TabIndex = 22;
            // 
            // _cloudBrowseButton
            // 
            this._cloudBrowseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this._cloudBrowseButton.Location = new Point(290, 0);
            this._cloudBrowseButton.Margin = new Padding(0);
            this._cloudBrowseButton.Name = "_cloudBrowseButton";
            this._cloudBrowseButton.Size = new Size(27, 20);
            this._cloudBrowseButton.TabIndex = 23;
            this._cloudBrowseButton.Text = "...";
            this._cloudBrowseButton.UseVisualStyleBackColor = true;
            this._cloudBrowseButton.Click += new EventHandler(this.CloudBrowseButton_Click);
            // 
            // _hostErrorImage
            // 
            this._hostErrorImage.Image = Properties.Resources.Error;
            this._hostErrorImage.Location = new Point(51, 242);
            this._hostErrorImage.Margin = new Padding(0);
            this._hostErrorImage.Name = "_hostErrorImage";
            this._hostErrorImage.Size = new Size(16, 16);
            this._hostErrorImage.SizeMode = PictureBoxSizeMode.StretchImage;
            this._hostErrorImage.TabIndex = 29;
            this._hostErrorImage.TabStop = false;
            this._hostErrorImage.Visible = false;
            // 
            // _uploadToolTip
            // 
            this._uploadToolTip.AutomaticDelay = 0;
            // 
            // UploadDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new Size(402, 455);
            this.Controls.Add(this._hostErrorImage);
            this.Controls.Add(this._cloudPathPanel);
            this.Controls.Add(this._portTextBox);
            this.Controls.Add(this._hostTextBox);
            this.Controls.Add(this._remotePathTextBox);
            this.Controls.Add(this._hostNameLabel);
            this.Controls.Add(this._remotPathLabel);
            this.Controls.Add(this._portLabel);
            this.Controls.Add(this._protocolComboBox);
            this.Controls.Add(this._statusLabel);
            this.Controls.Add(this._protocolLabel);
            this.Controls.Add(this._passwordTextBox);
            this.Controls.Add(this._passwordLabel);
            this.Controls.Add(this._userTextBox);
            this.Controls.Add(this._userLabel);
            this.Controls.Add(this._uploadButton);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._descriptionTextBox);
            this.Controls.Add(this._nameTextBox);
            this.Controls.Add(this._descriptionLabel);
            this.Controls.Add(this._nameLabel);
            this.Controls.Add(this._pathTextBox);
            this.Controls.Add(this._fileLabel);
            this.Controls.Add(this._browseButton);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._destinationLabel);
            this.Controls.Add(this._sourceLabel);
            this.Icon = Properties.Resources.ContentManagerClient;
            this.MinimumSize = new Size(300, 480);
            this.Name = "UploadDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Upload File";
            this.FormClosing += new FormClosingEventHandler(this.UploadDialog_FormClosing);
            this._cloudPathPanel.ResumeLayout(false);
            this._cloudPathPanel.PerformLayout();
            ((ISupportInitialize)this._hostErrorImage).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
