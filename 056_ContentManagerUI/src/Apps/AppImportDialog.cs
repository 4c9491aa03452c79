/*
 * Fetches an app package, stores it, and unpacks it into a SignApp that the caller reads from App,
 * AppDestinationLocation and SelectedCategory once the dialog closes with OK. The pipeline starts
 * in OnLoad: a file on a local drive is used where it is, and any other location is downloaded
 * into a new temporary directory. The package is then uploaded when automatic upload is on and the
 * connection properties are valid, or copied into the local apps folder when automatic upload is
 * off. Finally it is imported. The _categorySelected and _appLoaded flags together gate the OK
 * button, and every step shares one cancellation token that the Cancel button triggers.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using static Logging;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZALVATRO.ContentManagerShared.Upload;
using ZalvaTro.Base;
using ContentManager.Services;
using System.Diagnostics.CodeAnalysis;
using ContentManager.DataModel;
using ContentManager.DataModel.Apps;
using ContentManager.DataModel.Security;
using ContentManager.UI.Forms;
using ContentManager.UI.Utilities;
using ContentManager.Util;
using ZALVATRO.Import.Apps;
using UiUtil = ContentManager.UI.Utilities.UiUtil;


namespace ContentManager.UI.Apps
{
    public class AppImportDialog : Form
    {
        readonly IDataProviderHelper _dataHelper;
        /// <summary>
        /// Set by a tree selection, or up front when there are no categories to choose from.
        /// </summary>
        bool _categorySelected;
        /// <summary>
        /// Set only after ImportAppAsync has built App.
        /// </summary>
        bool _appLoaded;
        DynamicUrl _appSourceLocation;
        /// <summary>
        /// Path of the package file that is actually read, either the local source itself or the
        /// downloaded copy.
        /// </summary>
        string _appSourcePath;
        /// <summary>
        /// True only for downloaded copies, so ExecuteAsync never deletes the folder of a user's
        /// own file.
        /// </summary>
        bool _deleteSourceLocation;
        private CancellationTokenSource _cancelTokenSource;
        private readonly SftpConnectionProperties _uploadConnectionProperties;

        public AppImportDialog(DynamicUrl appLocation, IDataProviderHelper dataHelper, Guid selectedCategoryId) : this()
        {
            // Default upload target, null when settings are absent. ExecuteAsyncCore replaces it
            // for cloud app storage.
            _uploadConnectionProperties = dataHelper.Settings != null && dataHelper.Settings.UploadConnectionProperties != null ? dataHelper.Settings.UploadConnectionProperties : null;
            _appSourceLocation = appLocation;
            _dataHelper = dataHelper;

            categorySelector.CategorySelectControl.AfterSelect += categorySelectControl_AfterSelect;
            categorySelector.CategorySelectControl.DataHelper = _dataHelper;
            categorySelector.CategorySelectControl.SelectedCategoryId = selectedCategoryId;
            categorySelector.CategorySelectControl.LoadCategories(typeof(SignAppCategory));
            // Stays disabled until the import succeeds, so no category can be picked for an app
            // that failed to load.
            categorySelector.Enabled = false;
            // With no categories loaded there is nothing to select, so the selector is hidden and
            // the category condition counts as met. OK then depends only on the app loading, and
            // the form shrinks to its 490x225 minimum.
            if (categorySelector.CategorySelectControl.Root.Nodes.Count == 0)
            {
                categorySelector.Visible = false;
                _categorySelected = true;
                this.Size = MinimumSize;
                CheckOKButton();
            }
        }

        void CheckOKButton()
        {
            _okButton.Enabled = (_categorySelected && _appLoaded);
        }

        /// <summary>
        /// This constructor for the WindowsForms visual designer only.
        /// </summary>
        private AppImportDialog()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Null until ImportAppAsync finishes without error.
        /// </summary>
        public SignApp App { get; private set; }
        
        #region Windows Form Designer generated code
        
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && components != null)
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        /// <remarks>
        /// What: need a custom dialog to select category and confirm import app
        /// Why: needed to incorporate both the category select and willing to import controls in one dialog
        /// How: generated code modified by hand
        /// </remarks>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(AppImportDialog));
            this._cancelButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._progressBar = new System.Windows.Forms.ProgressBar();
            this._statusLabel = new System.Windows.Forms.Label();
            this.categorySelector = new DynamicUrls.CategorySelector();
            this.SuspendLayout();
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(403, 253);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(75, 23);
            this._cancelButton.TabIndex = 4;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this.CancelButton_Click);
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Enabled = false;
            this._okButton.Location = new System.Drawing.Point(322, 253);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(75, 23);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _progressBar
            // 
            this._progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._progressBar.Location = new System.Drawing.Point(15, 9);
            this._progressBar.Name = "_progressBar";
            this._progressBar.Size = new System.Drawing.Size(467, 23);
            this._progressBar.TabIndex = 0;
            this._progressBar.Visible = false;
            // 
            // _statusLabel
            // 
            this._statusLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._statusLabel.AutoEllipsis = true;
            this._statusLabel.Location = new System.Drawing.Point(15, 39);
            this._statusLabel.Name = "_statusLabel";
            this._statusLabel.Size = new System.Drawing.Size(467, 13);
            this._statusLabel.TabIndex = 5;
            this._statusLabel.Text = "<Status text>";
            this._statusLabel.Visible = false;
            // 
            // categorySelector
            // 
            this.categorySelector.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.categorySelector.Location = new System.Drawing.Point(15, 60);
            this.categorySelector.Name = "categorySelector";
            this.categorySelector.Size = new System.Drawing.Size(467, 181);
            this.categorySelector.TabIndex = 6;
            // 
            // AppImportDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(494, 288);
            this.Controls.Add(this.categorySelector);
            this.Controls.Add(this._statusLabel);
            this.Controls.Add(this._progressBar);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._cancelButton);
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.MinimumSize = new System.Drawing.Size(490, 225);
            this.Name = "AppImportDialog";
            this.ShowInTaskbar = false;
            this.Text = "App Import";
            this.TopMost = true;
            this.ResumeLayout(false);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.ProgressBar _progressBar;
        private System.Windows.Forms.Label _statusLabel;
        private DynamicUrls.CategorySelector categorySelector;

        #endregion
        
        /// <summary>
        /// The whole download/upload/import chain runs once, when the form loads. ExecuteAsync
        /// catches every exception, because nothing can observe a fault from an async void handler.
        /// </summary>
        protected override async void OnLoad(EventArgs e)
        {
            await ExecuteAsync();
        }

        private void categorySelectControl_AfterSelect(object sender, TreeViewEventArgs e)
        {
            _categorySelected = true;
            CheckOKButton();
        }

        /// <summary>
        /// Filled by UploadAppAsync or CopyAppLocallyAsync, or else set to the source location just
        /// before the import.
        /// </summary>
        public DynamicUrl AppDestinationLocation { get; private set; }

        async Task ExecuteAsync()
        {
            try
            {
                await ExecuteAsyncCore();
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected exception in AppImportDialog.ExecuteAsync.", ex);
            }
            finally
            {
                // Runs after the import has finished or failed. The whole parent directory is
                // removed because DownloadAppAsync creates one temporary directory per download.
                // The File.Exists check skips cleanup when the download failed before the file was
                // created.
                string sourceFolder = _deleteSourceLocation ? _appSourcePath : null;
                if (sourceFolder != null && File.Exists(sourceFolder))
                {
                    string directory = Path.GetDirectoryName(sourceFolder);
                    try
                    {
                        Directory.Delete(directory, true);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format("Error while deleting temporary directory at \"{0}\".", directory), ex);
                    }
                }
            }
        }

        async Task ExecuteAsyncCore()
        {
            bool success = true;
            // Replaces any earlier source so the token used below belongs to this run alone.
            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Dispose();
                _cancelTokenSource = null;
            }
            _cancelTokenSource = new CancellationTokenSource(); 
            _okButton.Enabled = false;
            _progressBar.Visible = true;
            _statusLabel.Visible = true;
            
            // Only a file on a local drive is read in place. Any other source goes through the
            // downloader and becomes a temporary copy.
            bool isLocalFile = _appSourceLocation.IsFile(new BasicContext()) && ContentManager.Util.IO.IsOnLocalDrive(_appSourceLocation.Path);
            
            if (isLocalFile)
            {
                _appSourcePath = _appSourceLocation.Path;
                _deleteSourceLocation = false;
            }
            else
            {
                success = await DownloadAppAsync();
            }

            if (!success)
            {
                return; // Error or cancel occurred
            }
            
            // Progress<int> is created on the UI thread, so the reports from the upload and import
            // tasks are posted back to that thread before they touch the progress bar.
            IProgress<int> uploadProgressAction = new Progress<int>(x => { SetProgress(x); });
            SftpConnectionProperties uploadConnectionProperties = _uploadConnectionProperties;
            // Automatic upload defaults to the general upload properties. For cloud app storage it
            // uses the app upload properties instead, and clears them when they point at a hosted
            // service over SFTP. Invalid or cleared properties mean no upload at all, with success
            // still true, so the import goes ahead.
            if (_dataHelper.Settings.AutomaticallyUploadImportedItem)
            {
                if (_dataHelper.Settings.AppStorageLocation == AppStorageLocation.ZALVATROCloud)
                {
                    uploadConnectionProperties = _dataHelper.Settings.AppUploadConnectionProperties;
                    if (uploadConnectionProperties != null && uploadConnectionProperties.Protocol == Protocol.SecureFileTransfer 
                        && UploadDialog.IsHostedZalvatroServices(uploadConnectionProperties.Hostname))
                    {
                        uploadConnectionProperties = null;
                    }
                }
                if (SftpConnectionProperties.IsValid(uploadConnectionProperties))
                {
                    success = await UploadAppAsync(uploadProgressAction, uploadConnectionProperties);
                }
            }
            else
            {
                // Without automatic upload, the package is copied into the local apps folder
                // instead.
                success = await CopyAppLocallyAsync();
            }
            if (!success)
            {
                return; // Error or cancel occurred
            }

            _progressBar.Value = 0;
            _statusLabel.Text = "Importing app.";
            _okButton.Enabled = false;
            // Covers the runs where no step chose a destination. For example, with automatic
            // upload on but no valid properties, the app keeps pointing at its original location.
            if (DynamicUrl.IsNullOrEmpty(AppDestinationLocation))
            {
                AppDestinationLocation = _appSourceLocation;
            }
            await ImportAppAsync(uploadProgressAction);
        }
        
        async Task<bool> DownloadAppAsync()
        {
            // Only the download's percentage is passed on to the progress bar.
            IProgress<DynamicUrlDownloaderProgressEventArgs> progress = new Progress<DynamicUrlDownloaderProgressEventArgs>(x => { SetProgress(x.PercentComplete); });
            bool success = true;
            try
            {
                _statusLabel.Text = string.Format("Downloading file from {0}.", _appSourceLocation.ToString());

                BasicContext context = new BasicContext(null, _dataHelper);
                using (DynamicUrlDownloader downloader = new DynamicUrlDownloader(_appSourceLocation, context, Signage.Settings.DownloadService))
                {
                    DynamicUrlDownloadResult result = await downloader.ExecuteAsync(progress, _cancelTokenSource.Token);
                    // A fresh temporary directory per download keeps same-named packages apart and
                    // lets ExecuteAsync delete it as a whole.
                    string tempDirectoryPath = Util.IO.CreateTempDirectory(null);
                    string filePath = Path.Combine(tempDirectoryPath, result.LocalFileName());
                    _appSourcePath = filePath;
                    // Set before the file is written, so a partly written file is still cleaned
                    // up.
                    _deleteSourceLocation = true;
                    try
                    {
                        using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                        {
                            await result.Stream.CopyToAsync(fileStream);
                        }
                        // Called directly, because the continuation after the await resumes on the
                        // UI thread.
                        SetProgress(100);
                    }
                    catch (Exception ex)
                    {
                        Logger.Warn(string.Format("Error while creating temporary file at \"{0}\" for downloaded resource.", filePath), ex);
                        ShowError(ex.Message);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error while downloading file.", ex);
                ShowError(string.Format("Unexpected error while downloading file:\n{0}", ex.Message));
                success = false;
            }

            return success;
        }

        async Task<bool> CopyAppLocallyAsync()
        {
            bool success = true;
            _statusLabel.Text = "Copying app file to folder on local machine.";
            try
            {
                string filePath = _appSourcePath;
                // Only the file name is kept. For example, a source named clock.zip becomes
                // clock.zip inside LocalAppsPath, and File.Create overwrites any existing file
                // with that name.
                string newPath = Path.Combine(Paths.LocalAppsPath, Path.GetFileName(filePath));
                // A package that already sits in the apps folder is not copied onto itself.
                if (filePath != newPath)
                {
                    using (FileStream sourceStream = File.Open(filePath, FileMode.Open))
                    {
                        using (FileStream destinationStream = File.Create(newPath))
                        {
                            await sourceStream.CopyToAsync(destinationStream);
                        }
                    }
                }
                // Only file sources get the local copy as their destination. Other sources fall
                // back to their original location in ExecuteAsyncCore.
                if (_appSourceLocation.IsFile(new BasicContext()))
                {
                    AppDestinationLocation = new DynamicUrl(newPath);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Unexpected error while copying app file.", ex);
                ShowError(ex.Message);
                success = false;
            }
            return success;
        }

        async Task<bool> UploadAppAsync(IProgress<int> progressAction, SftpConnectionProperties connectionProperties)
        {
            bool success = true;
            SetProgress(0);

            // File uploaded to ZalvatroCloud app storage gets the same built-in ZALVATRO _uploadConnectionProperties
            // as content managed by  ContentManagerCloudDataProvider, but the endpoint URI differs.
            string originalHostname = connectionProperties.Hostname;
            if (connectionProperties.Protocol == Protocol.ZalvatroCloud)
            {
                // Cloud uploads reuse the shared connection object but must target the cloud app
                // endpoint, so the hostname is set for this upload and restored afterwards.
                connectionProperties.Hostname = UiUtil.GetZalvatroCloudUrl();
            }

            try
            {
                _statusLabel.Text = string.Format("Uploading app file to {0}.", connectionProperties.ToString());
                IUploadFile uploadfile = new LocalFile(_appSourcePath);
                string remoteFileName = Path.GetFileName(uploadfile.FileName);
                // The dialog's hash code serves as the upload job name. The company id falls back
                // to Guid.Empty when settings are missing.
                string jobName = this.GetHashCode().ToString();
                Guid companyId = _dataHelper.Settings?.ZalvatroCloudCompanyId ?? Guid.Empty;

                // The token registration turns a Cancel click into CancelUpload. Disposing the
                // registration detaches it once the upload has ended.
                using (FileUploader fileUploader = UploaderFactory.CreateUploader(connectionProperties, jobName, uploadfile, remoteFileName, 
                           string.Empty, companyId, Signage.Settings.DownloadService.DownloadContext))
                using (var tokenRegistration = _cancelTokenSource.Token.Register(() => fileUploader.CancelUpload()))
                {
                    FileUploaderTask uploadTask = new FileUploaderTask(fileUploader, progressAction);
                    try
                    {
                        await uploadTask.ExecuteAsync();
                        // The uploader's remote location becomes the app's destination only when
                        // the upload succeeded.
                        AppDestinationLocation = fileUploader.Location;
                    }
                    catch (Exception ex)
                    {
                        Logger.Error("Unexpected error when uploading app.", ex);
                        ShowError(ex.Message);
                        success = false;
                    }
                }
            }
            finally
            {
                // The hostname is restored even when the upload throws, because
                // connectionProperties can be the settings' own instance.
                connectionProperties.Hostname = originalHostname;
            }

            return success;
        }

        /// <summary>
        /// Cancelling the token stops whichever step is running. The button's DialogResult.Cancel
        /// also closes a modal dialog.
        /// </summary>
        private void CancelButton_Click(object sender, EventArgs e)
        {
            if (_cancelTokenSource != null)
            {
                _cancelTokenSource.Cancel();
            }
        }
        
        /// <summary>
        /// Leaves Cancel enabled so the user can always close the dialog after a failure.
        /// </summary>
        void ShowError(string message)
        {
            _statusLabel.Visible = true;
            _statusLabel.Text = "Error importing app: " + message;
            _okButton.Enabled = false;
            _cancelButton.Enabled = true;
        }

        /// <summary>
        /// Unpacks the package into LocalAppsPath and wraps the returned manifest in a new SignApp
        /// pointing at AppDestinationLocation.
        /// </summary>
        async Task ImportAppAsync(IProgress<int> progressAction)
        {
            string packageFilePath = _appSourcePath;
            string outputDirectoryRoot = Paths.LocalAppsPath;
            SignAppManifest appManifest = null;
            try
            {
                using (AppImport import = new AppImport(packageFilePath))
                {
                    AppImportTask importTask = new AppImportTask(import);
                    appManifest = await importTask.ExecuteAsync(outputDirectoryRoot, progressAction, _cancelTokenSource.Token);
                    SignApp newApp = new SignApp
                    {
                        DynamicUrl = AppDestinationLocation,
                        Manifest = appManifest,
                        SuggestedRecurrence = new Recurrence()
                    };
                    // An access list is created only for an administrator on a secured provider.
                    // Its level id is the new app's own UniqueId.
                    AccessControlList newAcl = _dataHelper.IsSecured && _dataHelper.IsAdministrator ? new AccessControlList(newApp) : null;
                    if (newAcl != null)
                    {
                        newAcl.LevelId = newApp.UniqueId;
                        _dataHelper.SetAclForEntity(newApp, newAcl);
                    }
                    
                    // From here on the dialog is complete, and OK enables as soon as a category is
                    // also selected.
                    this.App = newApp;
                    SetProgress(100);
                    _statusLabel.Text = string.Format("The app \"{0}\" is ready to import.", newApp.Name);
                    _cancelButton.Enabled = true;
                    _appLoaded = true;
                    categorySelector.Enabled = true;
                    CheckOKButton();
                }
            }
            catch (Exception ex)
            {
                // appManifest is set only after extraction returns, so the output directory is
                // removed only for failures after that point, such as SetAclForEntity throwing.
                if (appManifest != null)
                {
                    DeleteAppDirectory(appManifest);
                }
                // A cancelled import closes the dialog instead of showing an error.
                if (ex is OperationCanceledException)
                {
                    DialogResult = DialogResult.Cancel;
                }
                else
                {
                    Logger.Error("Unexpected error while importing app.", ex);
                    SetProgress(0);
                    ShowError(ex.Message);
                }
            }
        }

        /// <summary>
        /// Delete local app directory created by the app import (but not the import zip package).
        /// </summary>
        /// <param name="manifest"></param>
        void DeleteAppDirectory(SignAppManifest manifest)
        {
            try
            {
                // Only the extracted output is removed; the package file stays.
                AppImport.DeleteOutputDirectory(manifest, Paths.LocalAppsPath);
            }
            catch (Exception ex)
            {
                Logger.Error($"Error deleting output directory for app {manifest}.", ex);
            }
        }


        /// <summary>
        /// percent must be within the bar's default 0..100 range, or ProgressBar throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void SetProgress(int percent)
        {
            _progressBar.Value = percent;
        }

        public SignAppCategory SelectedCategory
        {
            // Returns null when no node is selected or when the node's Tag is not a
            // SignAppCategory.
            get => categorySelector.CategorySelectControl.SelectedNode != null
                ? categorySelector.CategorySelectControl.SelectedNode.Tag as SignAppCategory
                : null;
            set
            {
                // A null value leaves the current selection as it is.
                if (value != null) categorySelector.CategorySelectControl.SelectedCategoryId = value.UniqueId;
            }
        }
    }
}
