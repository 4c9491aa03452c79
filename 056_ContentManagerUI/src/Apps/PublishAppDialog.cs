/*
 * Runs a dialog around a PublishAppControl whose view model describes the app being published,
 * with the OK button's Enabled property bound to the view model's IsValid. The Import button opens
 * a menu with three sources: an existing app package's manifest, a channel resource that is
 * downloaded and parsed into events, or the channel's variables. Each of these sources writes its
 * result into the view model. Context must be assigned before any of this, because its setter
 * copies the channel id into the view model and the import handlers read Context. Download results
 * and errors are passed back to the UI thread through BeginInvoke and are dropped once the form's
 * handle is gone.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using ContentManager.UI.ViewModels.Apps;
using System.Threading.Tasks;
using ContentManager.DataModel.Apps;
using ContentManager.UI.Channels;
using ContentManager.Util;

using static Logging;
using ContentManager.UI.Properties;
using ZALVATRO.Import.Apps;
using ZalvaTro.Download;
using ZalvaTro.Download.Context;
using ZalvaTro.Download.LiveData;
using ZalvaTro.Download.Parsers;
using ContentManager.DataModel;

namespace ContentManager.UI.Apps
{
    public partial class PublishAppDialog : Form
    {
        public PublishAppDialog()
        {
            InitializeComponent();
            // Hooked up right after the designer creates the control, so that moving focus to
            // Cancel does not trigger parameter validation.
            _publishAppControl.ParameterValidating += PublishAppControl_ParameterValidating;
            this.LoadSettings();
        }

        public PublishAppViewModel ViewModel => this._publishAppControl.ViewModel;

        private IPlayerContext _playerContext;
        /// <summary>
        /// The setter reads value.Channel.UniqueId, so the assigned context and its Channel must
        /// both be non-null at the time of assignment.
        /// </summary>
        public IPlayerContext Context
        {
            get { return _playerContext; }
            set
            {
                _playerContext = value;
                _publishAppControl.ViewModel.Id = value.Channel.UniqueId;
            }
        }

        private void LoadSettings()
        {
            var dialogSize = Properties.Settings.Default.PublishAppDialogSize;
            // A zero size means nothing has been stored yet. A stored size is clamped to the
            // current working area: for example, 800x1200 saved on a screen whose work area is
            // 1040 high becomes 800x1040.
            if (dialogSize.Width > 0 && dialogSize.Height > 0)
            {
                var workArea = Screen.GetWorkingArea(this);
                dialogSize.Height = Math.Min(dialogSize.Height, workArea.Height);
                dialogSize.Width = Math.Min(dialogSize.Width, workArea.Width);
                this.Size = dialogSize;
            }
            // The window state is restored even when no size was stored.
            this.WindowState = Properties.Settings.Default.PublishAppDialogWindowState;
        }

        private void SaveSettings()
        {
            // Writes into the settings object only. This method is reached only when the dialog
            // closes with OK.
            Properties.Settings.Default.PublishAppDialogSize = DialogHelper.NormalWindowStateBounds(this).Size;
            Properties.Settings.Default.PublishAppDialogWindowState = this.WindowState;
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            var vm = ViewModel;
            // The binding is added at load time, so from then on the OK button follows IsValid.
            this._okButton.DataBindings.Add("Enabled", vm, "IsValid");
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            // This is OK when the OK button was used, because that button's DialogResult is set in
            // the designer.
            if (this.DialogResult == DialogResult.OK)
            {
                this.SaveSettings();
            }
            base.OnFormClosed(e);
        }

        private void _importMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            // Importing variables needs a channel, so that item is greyed out without one.
            this._importVariablesMenuItem.Enabled = Context.Channel != null;
        }

        private void _importButton_Click(object sender, EventArgs e)
        {
            // Drops the menu from the button's bottom-left corner.
            _importMenuStrip.Show(_importButton, 0, _importButton.ClientRectangle.Bottom);
        }

        private void _importAppMenuItem_Click(object sender, EventArgs e)
        {
            // Closes the menu first so it does not stay open behind the file dialog.
            this._importMenuStrip.Close();
            using var openFileDialog = new OpenFileDialog {
                AddExtension = true,
                CheckFileExists = true,
                CheckPathExists = true,
                DefaultExt = ".dsapp",
                Filter = ContentDescriptor.FileDialogFilter(typeof(SignApp)),
                FilterIndex = 0,
                Title = "Select App to Import"
            };
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.ImportFromApp(openFileDialog.FileName);
            }
        }

        /// <summary>
        /// If the manifest cannot be read, whether it throws or comes back null, the user sees an
        /// error and the view model is left untouched. For documentation, icons and additional
        /// files, the package path itself is stored rather than the file names inside the manifest.
        /// </summary>
        private void ImportFromApp(string appPath)
        {
            SignAppManifest appManifest;
            try
            {
                using var appImport = new AppImport(appPath);
                appManifest = appImport.AppManifest;
            }
            catch (Exception ex)
            {
                Logger.Error("ImportAppManifest: Error reading manifest from app.", ex);
                appManifest = null;
            }

            if (appManifest == null)
            {
                MessageBox.Show($"The file \"{appPath} \" is not a valid app.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // import App configuration
            _publishAppControl.ViewModel.Read(appManifest);

            // import documenation
            if (!string.IsNullOrEmpty(appManifest.DocumentationFile))
            {
                // Unlike the icon and file lists, DocumentationPath is not reset when the manifest
                // has no documentation, so a value from an earlier import stays.
                _publishAppControl.ViewModel.DocumentationPath = appPath;
            }

            // import Icon     
            _publishAppControl.ViewModel.IconFiles.Clear();
            // The list was cleared just above in every case. An app without icons therefore leaves
            // it empty, and otherwise it gets one entry that points at the package.
            if (!CollectionsUtil.IsNullOrEmpty(appManifest.IconFiles))
            {
                _publishAppControl.ViewModel.IconFiles.Add(new IconFile()
                {
                    FileName = appPath
                });
            }

            // import aditional file
            _publishAppControl.ViewModel.AdditionalFiles.Clear();
            // Same pattern as icons: cleared unconditionally, then filled with the package path
            // when the manifest lists any additional files.
            if (!CollectionsUtil.IsNullOrEmpty(appManifest.AdditionalFiles))
            {
                _publishAppControl.ViewModel.AdditionalFiles.Add(appPath);
            }
        }

        /// <summary>
        /// This is an async void event handler, so it relies on ImportResourceFile catching its own
        /// exceptions. The import runs only if the resource dialog returns OK.
        /// </summary>
        private async void _importResourcesMenuItem_Click(object sender, EventArgs e)
        {
            this._importMenuStrip.Close();
            using var crd = new ChannelResourcesDialog(false);
            crd.Context = this.Context;
            if (crd.ShowDialog() == DialogResult.OK)
                await ImportResourceFile(crd.DynamicUrl, crd.DataFormat);
        }

        private void _importVariablesMenuItem_Click(object sender, EventArgs e)
        {
            this._importMenuStrip.Close();
            if (this.Context.Channel == null)
                return;

            // Every channel variable becomes a required parameter, with the variable's value used
            // as its default.
            _publishAppControl.ViewModel.SetMetaParameters(Context.Channel.Variables.Select(kv => new SignAppMetaParameter() {
                Name = kv.Key,
                DefaultValue = kv.Value,
                IsRequired = true
            }));
        }

        /// <summary>
        /// The Import button is disabled for the whole download and parse, and the finally block
        /// turns it back on even after a failure. Failures while building or running the downloader
        /// go to HandleImportDownloaderError.
        /// </summary>
        private async Task ImportResourceFile(DynamicUrl url, DataFormat dataFormat)
        {
            try
            {
                using var importDownloader = new DynamicUrlDownloader(url, Context, Signage.Settings.DownloadService);
                {
                    _importButton.Enabled = false;
                    var result = await importDownloader.ExecuteAsync();
                    await HandleDownloadResult(result, dataFormat);
                }
            }
            catch (Exception ex)
            {
                this.HandleImportDownloaderError(ex);
            }
            finally
            {
                this._importButton.Enabled = true;
            }
        }

        private async Task HandleDownloadResult(DynamicUrlDownloadResult downloadResult, DataFormat dataFormat)
        {
            // The form may have been closed while the download was awaited; in that case the
            // result is ignored.
            if (!this.IsHandleCreated || this.IsDisposed || this.Disposing)
            {
                return;
            }

            IEnumerable<SignAppMetaParameter> metaParams = null;

            try
            {
                var parser = DataParsing.CreateParser(dataFormat, Context, Signage.Settings.DownloadService.FileRetriever);
                var events = await parser.ParsedDataFromArgsAsync(downloadResult);
                // A null result is turned into an exception so the user sees a message instead of
                // an empty parameter list.
                if (events == null)
                {
                    throw new Exception("Resource did not yield any data.");
                }

                // The query is deferred. Rows are filtered and projected only when
                // SetMetaParameters enumerates it, which happens after this try block, so Context
                // is read at that point. Only rows that have a Key or Name field become
                // parameters.
                metaParams = events
                    .Where((Event r) => r.HasFieldName("Key") || r.HasFieldName("Name"))
                    .Select((Event r) =>
                    {
                        // IsRequired defaults to true when the field is missing or cannot be
                        // parsed. For example, "False" gives false, but "no" gives true.
                        if (!r.TryGetValue("IsRequired", out string isRequiredStr) ||
                            !bool.TryParse(isRequiredStr, out var isRequired))
                        {
                            isRequired = true;
                        }
                        // Key is preferred over Name. The default value is taken from DefaultValue
                        // first, then the localized Value, then Value_en.
                        return new SignAppMetaParameter()
                        {
                            Name = r.Value("Key") ?? r.Value("Name"),
                            DefaultValue = r.Value("DefaultValue") ?? EventUtil.ValueI18n(r, "Value", Context) ?? r.Value("Value_en"),
                            Description = r.Value("Description"),
                            IsRequired = isRequired
                        };
                    });
            }
            catch (Exception ex)
            {
                HandleImportDownloaderError(ex);
                return; 
            }

            this.HandleImportDownloaderCompleted(metaParams);
        }

        /// <summary>
        /// Checks for a disposed form before BeginInvoke, because BeginInvoke needs a live handle.
        /// When called off the UI thread, it posts itself back with the same argument.
        /// </summary>
        private void HandleImportDownloaderCompleted(IEnumerable<SignAppMetaParameter> value)
        {
            if (!this.IsHandleCreated || this.IsDisposed || this.Disposing)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<IEnumerable<SignAppMetaParameter>>(this.HandleImportDownloaderCompleted), value);
                return;
            }

            this._publishAppControl.ViewModel.SetMetaParameters(value);
        }

        private void ImportDownloader_FatalError(object sender, FieldEventArgs<DynamicUrlDownloadException> e)
        {
            if (!this.IsHandleCreated || this.IsDisposed || this.Disposing)
            {
                return;
            }
            this.HandleImportDownloaderError(e.Value);
        }

        /// <summary>
        /// Uses the same disposal check and UI-thread re-posting as the completion handler. It then
        /// logs the exception and shows its message.
        /// </summary>
        private void HandleImportDownloaderError(Exception ex)
        {
            if (!this.IsHandleCreated || this.IsDisposed || this.Disposing)
            {
                return;
            }
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<Exception>(this.HandleImportDownloaderError), ex);
                return;
            }
            Logger.Error("PublishAppDialog: Error importing resources.", ex);

            MessageBox.Show("There was an error importing resources:\n\n" + ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void _cancelButton_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// Checking ActiveControl covers the moment focus moves onto the Cancel button, before its
        /// Click handler has set DialogResult.
        /// </summary>
        private void PublishAppControl_ParameterValidating(object sender, CancelEventArgs e)
        {
            // suppress validation if Cancel button pressed
            if (this.DialogResult == DialogResult.Cancel || this.ActiveControl == this._cancelButton)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The components container disposes what was created with it, which includes the import
        /// menu strip.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._importButton = new System.Windows.Forms.Button();
            this._okButton = new System.Windows.Forms.Button();
            this._cancelButton = new System.Windows.Forms.Button();
            this._importMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
            this._importAppMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._importResourcesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._importVariablesMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._publishAppControl = new ContentManager.UI.Apps.PublishAppControl();
            this._importMenuStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // _importButton
            // 
            this._importButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._importButton.Image = global::ContentManager.UI.Properties.Resources.DownArrow;
            this._importButton.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this._importButton.Location = new System.Drawing.Point(14, 613);
            this._importButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._importButton.Name = "_importButton";
            this._importButton.Size = new System.Drawing.Size(88, 27);
            this._importButton.TabIndex = 1;
            this._importButton.Text = "&Import";
            this._importButton.UseVisualStyleBackColor = true;
            this._importButton.Click += new System.EventHandler(this._importButton_Click);
            // 
            // _okButton
            // 
            this._okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this._okButton.Location = new System.Drawing.Point(485, 613);
            this._okButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._okButton.Name = "_okButton";
            this._okButton.Size = new System.Drawing.Size(88, 27);
            this._okButton.TabIndex = 2;
            this._okButton.Text = "OK";
            this._okButton.UseVisualStyleBackColor = true;
            // 
            // _cancelButton
            // 
            this._cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._cancelButton.Location = new System.Drawing.Point(580, 613);
            this._cancelButton.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._cancelButton.Name = "_cancelButton";
            this._cancelButton.Size = new System.Drawing.Size(88, 27);
            this._cancelButton.TabIndex = 3;
            this._cancelButton.Text = "Cancel";
            this._cancelButton.UseVisualStyleBackColor = true;
            this._cancelButton.Click += new System.EventHandler(this._cancelButton_Click);
            // 
            // _importMenuStrip
            // 
            this._importMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._importAppMenuItem,
            this._importResourcesMenuItem,
            this._importVariablesMenuItem});
            this._importMenuStrip.Name = "_importMenuStrip";
            this._importMenuStrip.Size = new System.Drawing.Size(230, 70);
            this._importMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this._importMenuStrip_Opening);
            // 
            // _importAppMenuItem
            // 
            this._importAppMenuItem.Name = "_importAppMenuItem";
            this._importAppMenuItem.Size = new System.Drawing.Size(229, 22);
            this._importAppMenuItem.Text = "&Configuration From App...";
            this._importAppMenuItem.Click += new System.EventHandler(this._importAppMenuItem_Click);
            // 
            // _importResourcesMenuItem
            // 
            this._importResourcesMenuItem.Name = "_importResourcesMenuItem";
            this._importResourcesMenuItem.Size = new System.Drawing.Size(229, 22);
            this._importResourcesMenuItem.Text = "&Parameters From Resources...";
            this._importResourcesMenuItem.Click += new System.EventHandler(this._importResourcesMenuItem_Click);
            // 
            // _importVariablesMenuItem
            // 
            this._importVariablesMenuItem.Name = "_importVariablesMenuItem";
            this._importVariablesMenuItem.Size = new System.Drawing.Size(229, 22);
            this._importVariablesMenuItem.Text = "Parameters From &Variables";
            this._importVariablesMenuItem.Click += new System.EventHandler(this._importVariablesMenuItem_Click);
            // 
            // _publishAppControl
            // 
            this._publishAppControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this._publishAppControl.Location = new System.Drawing.Point(14, 10);
            this._publishAppControl.Margin = new System.Windows.Forms.Padding(0);
            this._publishAppControl.Name = "_publishAppControl";
            this._publishAppControl.Size = new System.Drawing.Size(653, 596);
            this._publishAppControl.TabIndex = 0;
            // 
            // PublishAppDialog
            // 
            this.AcceptButton = this._okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._cancelButton;
            this.ClientSize = new System.Drawing.Size(681, 653);
            this.Controls.Add(this._publishAppControl);
            this.Controls.Add(this._cancelButton);
            this.Controls.Add(this._okButton);
            this.Controls.Add(this._importButton);
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MinimumSize = new System.Drawing.Size(697, 692);
            this.Name = "PublishAppDialog";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Publish App";
            this._importMenuStrip.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Owns the context menu strip created in InitializeComponent, and is disposed in Dispose.
        /// </summary>
        private IContainer components;
        private System.Windows.Forms.Button _importButton;
        private PublishAppControl _publishAppControl;
        private System.Windows.Forms.Button _okButton;
        private System.Windows.Forms.Button _cancelButton;
        private System.Windows.Forms.ContextMenuStrip _importMenuStrip;
        private System.Windows.Forms.ToolStripMenuItem _importAppMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _importResourcesMenuItem;
        private System.Windows.Forms.ToolStripMenuItem _importVariablesMenuItem;
    }
}
