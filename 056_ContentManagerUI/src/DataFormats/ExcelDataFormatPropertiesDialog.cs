/*
 * Lets the user pick which worksheet of an Excel source to read and whether its first row is a
 * header. On load, a background worker resolves the inherited DynamicUrl, requests the document
 * through the download service's cache, waits for it to arrive and reads its worksheet names. The
 * completion handler then fills the combo box on the UI thread. Read may run before that list
 * exists, so the wanted name is parked in _pendingWorksheetName and applied once the names are
 * loaded. The form stays a listener on the cached document until it closes, then releases it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using ContentManager.DataModel;
using ZalvaTro.Download;
using ZalvaTro.Download.Cache;
using ZalvaTro.Download.Context;
using ZalvaTro.PlayerManagerLink;
using static Logging;
using Signage;

namespace ContentManager.UI.DataFormats
{
    public class ExcelDataFormatPropertiesDialog : DataFormatPropertiesPopulator, ICachedDocumentListener
    {
        /// <summary>
        /// Set by CachedDocumentChanged or CachedDocumentError and waited on by the worker thread;
        /// being auto-reset, each signal releases one wait.
        /// </summary>
        private readonly AutoResetEvent _updatedDocumentEvent = new AutoResetEvent(false);
        /// <summary>
        /// Worksheet name from Read that could not yet be matched against the list; it is used and
        /// cleared once names are loaded.
        /// </summary>
        private string _pendingWorksheetName;
        private readonly IPlayerContext _context;
        /// <summary>
        /// Document obtained by the worker; the form keeps it and stays registered as its listener
        /// until OnFormClosed releases it.
        /// </summary>
        private CachedDocument _cachedDoc;

        private IContainer components;
        private GroupBox groupBox1;
        private Button okButton;
        private Button cancelButton;
        private CheckBox excelHeaderRowCheckBox;
        private ComboBox worksheetComboBox;
        private Label worksheetLabel;
        private BackgroundWorker worksheetWorker;

        public ExcelDataFormatPropertiesDialog(IPlayerContext context)
        {
            InitializeComponent();
            _context = context;
            // Header row defaults to checked until Read supplies the stored value.
            excelHeaderRowCheckBox.Checked = true;
        }

        ExcelDataFormatPropertiesDialog()
            : this(null)
        {
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            RetrieveWorksheetNamesAsync();
        }

        bool IsRetrievingWorksheetNames => worksheetWorker.IsBusy;

        public override void Read(DataFormat df)
        {
            var excelDataFormat = (ExcelDataFormat) df;

            // While the worker runs or the list is empty, the name cannot be matched, so it is
            // kept for WorksheetWorker_RunWorkerCompleted.
            if (IsRetrievingWorksheetNames || worksheetComboBox.Items.Count == 0)
            {
                _pendingWorksheetName = excelDataFormat.WorksheetName;
            }
            else
            {
                // A name missing from the list gives IndexOf -1, which clears the selection and,
                // through SelectedIndexChanged, disables OK.
                worksheetComboBox.SelectedIndex = worksheetComboBox.Items.IndexOf(excelDataFormat.WorksheetName);
            }
            excelHeaderRowCheckBox.Checked = excelDataFormat.HasHeaderRow;
        }

        public override void Write(DataFormat df)
        {
            var excelDataFormat = (ExcelDataFormat) df;

            string pendingOrSelectedWorksheetName;

            if (worksheetComboBox.SelectedIndex >= 0)
            {
                pendingOrSelectedWorksheetName = worksheetComboBox.SelectedItem.ToString();
            }
            else
            {
                // With no selection, a name still pending from Read is written back so it is not
                // lost; null becomes an empty string.
                pendingOrSelectedWorksheetName = string.IsNullOrEmpty(_pendingWorksheetName) ? string.Empty : _pendingWorksheetName;
            }

            excelDataFormat.WorksheetName = pendingOrSelectedWorksheetName;
            excelDataFormat.HasHeaderRow = excelHeaderRowCheckBox.Checked;
        }

        void RetrieveWorksheetNamesAsync()
        {
            // OK stays disabled until the completion handler calls CheckOkButton with a worksheet
            // selected.
            okButton.Enabled = false;
            worksheetWorker.RunWorkerAsync(DynamicUrl);
        }

        void WorksheetWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var url = (DynamicUrl) e.Argument;
                // Without a URL the result is null, and the completion handler leaves the combo
                // box empty.
                e.Result = DynamicUrl.IsNullOrEmpty(url) ? null : RetrieveDocumentFromCache(url, e);
            }
            catch (Exception ex)
            {
                Logger.Error("Error trying to process Excel spreadsheet", ex);
                MessageBox.Show("Error trying to process Excel spreadsheet. Please verify the Excel spreadsheet is not corrupted and that Microsoft Excel is installed / configured correctly.", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        IList<string> RetrieveDocumentFromCache(DynamicUrl url, CancelEventArgs e)
        {
            if (IsDisposed)
                throw new ObjectDisposedException(nameof(ExcelDataFormatPropertiesDialog));

            DynamicUrl resolved = DynamicUrlUtil.GetResolved(url, _context);
            resolved.CacheData = false;
            resolved.DeploymentBehavior = DeploymentBehavior.AlwaysLoadedOnPlayer;
            CachedDocumentRequest request = ((ICachedDocumentRequester) Signage.Settings.DownloadService).RequestCachedDocument(resolved, _context, StrategyInfo.File);

            _cachedDoc = request.Retrieve(this, out bool updated);
            _cachedDoc.AddListener(this);

            // If the document was not already current, the worker blocks for up to 30 seconds
            // (30000 ms) until a change or error callback fires, then carries on either way.
            if (!updated)
                _updatedDocumentEvent.WaitOne(30000);

            // A cancelled or missing worker yields null, so no parsing happens.
            if (e.Cancel || worksheetWorker == null || worksheetWorker.CancellationPending)
                return null;

            if (_cachedDoc != null && !DynamicUrl.IsNullOrEmpty(_cachedDoc.DynamicUrl))
            {
                return ExcelDataParser.WorksheetNames(DynamicUrlUtil.ToUrlString(_cachedDoc.DynamicUrl, _context));
            }

            return null;
        }

        void WorksheetWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The dialog may close before the worker finishes; touching disposed controls would
            // throw, so the result is dropped.
            if (IsDisposed)
                return;

            if (e.Error == null)
            {
                worksheetComboBox.BeginUpdate();
                worksheetComboBox.Items.Clear();

                if (e.Result != null)
                {
                    foreach (string worksheet in (List<string>) e.Result)
                        worksheetComboBox.Items.Add(worksheet);

                    // With no pending name, the first worksheet is selected. A pending name is
                    // looked up once and then cleared; if it is absent, the selection stays at -1
                    // and OK remains disabled.
                    if (string.IsNullOrEmpty(_pendingWorksheetName))
                    {
                        if (worksheetComboBox.Items.Count > 0)
                            worksheetComboBox.SelectedIndex = 0;
                    }
                    else
                    {
                        worksheetComboBox.SelectedIndex = worksheetComboBox.Items.IndexOf(_pendingWorksheetName);
                        _pendingWorksheetName = null;
                    }
                }

                worksheetComboBox.EndUpdate();
            }
            else
            {
                MessageBox.Show($"Error retrieving worksheet names: {e.Error.Message}", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            CheckOkButton();
        }
        void WorksheetComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            CheckOkButton();
        }

        /// <summary>
        /// Enables OK only while a worksheet is selected; called after loading and on every
        /// selection change.
        /// </summary>
        void CheckOkButton()
        {
            okButton.Enabled = worksheetComboBox.SelectedIndex >= 0;
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);

            // The field is cleared first so a repeated close cannot release the same document
            // twice, and the listener is removed before release so the form stops getting
            // callbacks.
            CachedDocument doc = _cachedDoc;
            _cachedDoc = null;

            if (doc != null)
            {
                doc.RemoveListener(this);
                doc.Release();
            }
        }

        /// <summary>
        /// Does nothing; only completed changes and errors matter, because they wake the waiting
        /// worker.
        /// </summary>
        public void CachedDocumentChanging(CachedDocument doc, object currentContent, object proposedContent, ref CachedDocumentChangingResult result)
        {
        }

        public void CachedDocumentChanged(CachedDocument doc, object content)
        {
            _updatedDocumentEvent.Set();
        }

        public void CachedDocumentError(CachedDocument doc, Exception error)
        {
            // An error also wakes the worker, so it does not wait out the full timeout.
            Logger.Warn("Error while retrieving document.", error);
            _updatedDocumentEvent.Set();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Besides layout, this wires the worker's DoWork and RunWorkerCompleted handlers and the
        /// combo's selection handler, and sets OK and Cancel as the accept and cancel buttons.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(ExcelDataFormatPropertiesDialog));
            groupBox1 = new GroupBox();
            excelHeaderRowCheckBox = new CheckBox();
            worksheetComboBox = new ComboBox();
            worksheetLabel = new Label();
            okButton = new Button();
            cancelButton = new Button();
            worksheetWorker = new BackgroundWorker();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // groupBox1
            // 
            groupBox1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            groupBox1.Controls.Add(excelHeaderRowCheckBox);
            groupBox1.Controls.Add(worksheetComboBox);
            groupBox1.Controls.Add(worksheetLabel);
            groupBox1.Location = new System.Drawing.Point(12, 13);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(268, 80);
            groupBox1.TabIndex = 0;
            groupBox1.TabStop = false;
            // 
            // excelHeaderRowCheckBox
            // 
            excelHeaderRowCheckBox.AutoSize = true;
            excelHeaderRowCheckBox.Location = new System.Drawing.Point(9, 50);
            excelHeaderRowCheckBox.Name = "excelHeaderRowCheckBox";
            excelHeaderRowCheckBox.Size = new System.Drawing.Size(131, 17);
            excelHeaderRowCheckBox.TabIndex = 66;
            excelHeaderRowCheckBox.Text = "&First row is header row";
            excelHeaderRowCheckBox.UseVisualStyleBackColor = true;
            // 
            // worksheetComboBox
            // 
            worksheetComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            worksheetComboBox.FormattingEnabled = true;
            worksheetComboBox.Location = new System.Drawing.Point(74, 19);
            worksheetComboBox.Name = "worksheetComboBox";
            worksheetComboBox.Size = new System.Drawing.Size(188, 21);
            worksheetComboBox.TabIndex = 65;
            worksheetComboBox.SelectedIndexChanged += new EventHandler(WorksheetComboBox_SelectedIndexChanged);
            // 
            // worksheetLabel
            // 
            worksheetLabel.AutoSize = true;
            worksheetLabel.Location = new System.Drawing.Point(6, 22);
            worksheetLabel.Name = "worksheetLabel";
            worksheetLabel.Size = new System.Drawing.Size(62, 13);
            worksheetLabel.TabIndex = 64;
            worksheetLabel.Text = "&Worksheet:";
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.DialogResult = DialogResult.OK;
            okButton.Location = new System.Drawing.Point(124, 99);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(75, 23);
            okButton.TabIndex = 1;
            okButton.Text = "OK";
            okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.Location = new System.Drawing.Point(205, 99);
            cancelButton.Name = "cancelButton";
            cancelButton.Size = new System.Drawing.Size(75, 23);
            cancelButton.TabIndex = 2;
            cancelButton.Text = "Cancel";
            cancelButton.UseVisualStyleBackColor = true;
            // 
            // worksheetWorker
            // 
            worksheetWorker.WorkerSupportsCancellation = true;
            worksheetWorker.DoWork += new DoWorkEventHandler(WorksheetWorker_DoWork);
            worksheetWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(WorksheetWorker_RunWorkerCompleted);
            // 
            // ExcelDataFormatPropertiesDialog
            // 
            AcceptButton = okButton;
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelButton;
            ClientSize = new System.Drawing.Size(292, 134);
            Controls.Add(cancelButton);
            Controls.Add(okButton);
            Controls.Add(groupBox1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Icon = Properties.Resources.ContentManagerClient;
            Name = "ExcelDataFormatPropertiesDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Excel Properties";
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
