/*
 * Edits the properties of a resource set in a Windows Forms dialog: URL, data format, update
 * interval, label, joined data sets, filters and the variables-or-preload choice. Most properties
 * pass straight through to child controls, so callers set them before showing the dialog and read
 * them back after OK. OK is enabled only while the URL control holds a non-empty URL, and this is
 * rechecked whenever that control raises StateChanged. The Filters button opens a WPF filter
 * dialog, fetching data for it first when the URL, format and context allow. Filters and
 * DistinctFields are replaced only when that dialog returns true and reports changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using ZalvaTro.Download.Context;
using ContentManager.DataModel;
using ContentManager.UI.ViewModels.LiveData;
using ContentManager.UI.ViewModels.LiveData.Layouts;
using ContentManager.UI.Wpf.LiveData;
using ZalvaTro.UtilWpf;
using ContentManager.UI.Settings;
using ContentManager.UI.PropertyControls;
using ContentManager.UI.ViewModels;
using ContentManager.UI.Shared.Settings;

namespace ContentManager.UI.Channels
{
    public class ChannelResourcesDialog : Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private Button okButton;
        private Button cancelButton;
        private DataFormatControl _dataFormatControl;
        private UrlBasedPropertiesControl _urlPropertiesControl;
        private GroupBox groupBox1;
        private UpdatablePropertiesControl _updateIntervalControl;
        private Label _labelLabel;
        private TextBox _labelTextBox;
        /// <summary>
        /// Backing field for Context; the setter also copies the same value into three child
        /// controls.
        /// </summary>
        private IPlayerContext _context;
        private JoinedDataSetPropertiesControl _joinedDataSetsControl;
        private Button _filterButton;
        private RadioButton _preloadDataRadioButton;
        private RadioButton _createVariablesRadioButton;
        private GroupBox _dataPropertiesGroupBox;
        /// <summary>
        /// Keeps the last non-null value assigned; Filters and DistinctFields are unpacked from it
        /// rather than read from it live.
        /// </summary>
        private IDataRetrieverProperties _dataRetrieverProperties;

        public ChannelResourcesDialog() : this(true)
        {
        }

        public ChannelResourcesDialog(bool showAllProperties)
        {
            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();
            _updateIntervalControl.IsValidityEnforced = false;

            // The reduced mode leaves only the URL and data format rows visible, so the form is
            // shortened to drop the empty space.
            if (!showAllProperties)
            {
                _updateIntervalControl.Visible =
                    _labelLabel.Visible =
                    _labelTextBox.Visible =
                    _joinedDataSetsControl.Visible =
                    _filterButton.Visible =
                    _dataPropertiesGroupBox.Visible = false;

                // The two Bottom values are in different coordinate frames, form and group box;
                // with the designer values this is (12 + 278) − (78 + 26) = 186 pixels. The group
                // box is anchored top and bottom, so it shrinks with the form while the
                // bottom-anchored buttons move up.
                Height -= (groupBox1.Bottom - _updateIntervalControl.Bottom);
            }

            // Sets the initial OK state, which is disabled until a URL has been supplied.
            CheckState();
        }

        public DynamicUrl DynamicUrl
        {
            get { return _urlPropertiesControl.DynamicUrl; }
            set { _urlPropertiesControl.DynamicUrl = value; }
        }

        public DataFormat DataFormat
        {
            get { return _dataFormatControl.DataFormat; }
            set
            {
                // A null assignment is ignored, so the control keeps whatever format it already
                // shows.
                if (value != null)
                {
                    _dataFormatControl.DataFormat = value;
                }
            }
        }

        public TimeSpan UpdateInterval
        {
            get { return _updateIntervalControl.UpdateInterval; }
            set { _updateIntervalControl.UpdateInterval = value; }
        }

        public string Label
        {
            get { return _labelTextBox.Text; }
            set { _labelTextBox.Text = value; }
        }

        public List<JoinedDataSet> JoinedDataSets
        {
            get { return _joinedDataSetsControl.JoinedDataSets; }
            set { _joinedDataSetsControl.JoinedDataSets = value; }
        }

        public bool ContainsVariableValues
        {
            get { return _createVariablesRadioButton.Checked; }
            set
            {
                // Both radio buttons sit in the same group box, so checking one clears the other;
                // if neither is checked, the getter reports false.
                if (value)
                {
                    _createVariablesRadioButton.Checked = true;
                }
                else
                {
                    _preloadDataRadioButton.Checked = true;
                }
            }
        }

        /// <summary>
        /// Stays null until DataRetrieverProperties is set or the filter dialog is accepted with
        /// changes.
        /// </summary>
        public List<EventListFilterRule> Filters
        {
            get;
            private set;
        }

        public IEnumerable<string> DistinctFields
        {
            get;
            private set;
        }

        public IDataRetrieverProperties DataRetrieverProperties
        {
            get { return _dataRetrieverProperties; }
            set
            {
                // A null assignment is ignored, leaving the earlier Filters and DistinctFields in
                // place.
                if (value != null)
                {
                    _dataRetrieverProperties = value;

                    // Unpack the strings in the persistent strings to the classes used in this context
                    Filters = BooleanValue.FiltersAsRules(_dataRetrieverProperties.Filter);
                    // Copies the sequence into a new list, so the list handed to the filter dialog
                    // is separate from the persisted properties object.
                    DistinctFields = new List<string>(_dataRetrieverProperties.DistinctFields);
                }
            }
        }

        public IPlayerContext Context
        {
            get { return _context; }
            set
            {
                _context = value;
                _urlPropertiesControl.Context = value;
                _dataFormatControl.Context = value;
                _joinedDataSetsControl.Context = value;
            }
        }

        /// <summary>
        /// Lets the OK button follow edits made inside the URL control.
        /// </summary>
        private void UrlPropertiesControl_StateChanged(object sender, EventArgs e)
        {
            CheckState();
        }

        private void CheckState()
        {
            okButton.Enabled = !DynamicUrl.IsNullOrEmpty(_urlPropertiesControl.DynamicUrl);
        }

        private void FilterButton_Click(object sender, EventArgs e)
        {
            // A fresh UserSettings is built on every click, and the layout is seeded with the
            // current filters and distinct fields.
            var dialogModel = new ResourceSetFilterDialogViewModel(new ViewModels.LiveData.LayoutSettings(Context, new UserSettings()))
            {
                Layout = new FreeFormEventListLayout
                {
                    FilterRules = Filters,
                    DistinctFields = DistinctFields
                }
            };

            var dialog = new ResourceSetFilterDialog(dialogModel);

            // Data is fetched only when format, URL and context are sufficient; otherwise the
            // filter dialog opens without data.
            if (DialogHelper.HaveEnoughInfoToFetchData(DataFormat, DynamicUrl, Context))
            {
                dialogModel.RetrieveData(DynamicUrl, DataFormat, JoinedDataSets);
            }

            // GetValueOrDefault turns a null result into false, and an accepted dialog with no
            // changes also leaves Filters and DistinctFields untouched.
            if (dialog.ShowDialogFromWinForms(this).GetValueOrDefault() && dialogModel.IsDirty) // Assume DialogResult is DialogResult.OK
            {
                var layout = dialogModel.Layout;
                Filters = layout.FilterRules;
                DistinctFields = layout.DistinctFields;
            }
        }

        private void JoinedDataSetsControl_JoinedDataSetDialogShow(object sender, EntityPropertiesDialogEventArgs e)
        {
            // Same sufficiency check as the filter button; this fetch passes only the URL and
            // format, without the joined data sets.
            if (DialogHelper.HaveEnoughInfoToFetchData(DataFormat, DynamicUrl, Context))
            {
                var dialog = e.Dialog as JoinedDataSetListDialog;
                dialog.RetrieveDataAsync(DynamicUrl, DataFormat);
            }
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only on explicit disposal are the designer-held components released; finalizer calls
            // go straight to the base class.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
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
            this.okButton = new System.Windows.Forms.Button();
            this.cancelButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._dataPropertiesGroupBox = new System.Windows.Forms.GroupBox();
            this._createVariablesRadioButton = new System.Windows.Forms.RadioButton();
            this._preloadDataRadioButton = new System.Windows.Forms.RadioButton();
            this._filterButton = new System.Windows.Forms.Button();
            this._joinedDataSetsControl = new ContentManager.UI.JoinedDataSetPropertiesControl();
            this._labelLabel = new System.Windows.Forms.Label();
            this._labelTextBox = new System.Windows.Forms.TextBox();
            this._updateIntervalControl = new ContentManager.UI.UpdatablePropertiesControl();
            this._urlPropertiesControl = new ContentManager.UI.PropertyControls.UrlBasedPropertiesControl();
            this._dataFormatControl = new ContentManager.UI.DataFormatControl();
            this.groupBox1.SuspendLayout();
            this._dataPropertiesGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.okButton.Location = new System.Drawing.Point(248, 296);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(75, 23);
            this.okButton.TabIndex = 10;
            this.okButton.Text = "OK";
            this.okButton.UseVisualStyleBackColor = true;
            // 
            // cancelButton
            // 
            this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancelButton.Location = new System.Drawing.Point(329, 296);
            this.cancelButton.Name = "cancelButton";
            this.cancelButton.Size = new System.Drawing.Size(75, 23);
            this.cancelButton.TabIndex = 11;
            this.cancelButton.Text = "Cancel";
            this.cancelButton.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox1.Controls.Add(this._dataPropertiesGroupBox);
            this.groupBox1.Controls.Add(this._filterButton);
            this.groupBox1.Controls.Add(this._joinedDataSetsControl);
            this.groupBox1.Controls.Add(this._labelLabel);
            this.groupBox1.Controls.Add(this._labelTextBox);
            this.groupBox1.Controls.Add(this._updateIntervalControl);
            this.groupBox1.Controls.Add(this._urlPropertiesControl);
            this.groupBox1.Controls.Add(this._dataFormatControl);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(392, 278);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            // 
            // _dataPropertiesGroupBox
            // 
            this._dataPropertiesGroupBox.Controls.Add(this._createVariablesRadioButton);
            this._dataPropertiesGroupBox.Controls.Add(this._preloadDataRadioButton);
            this._dataPropertiesGroupBox.Location = new System.Drawing.Point(11, 163);
            this._dataPropertiesGroupBox.Name = "_dataPropertiesGroupBox";
            this._dataPropertiesGroupBox.Size = new System.Drawing.Size(368, 71);
            this._dataPropertiesGroupBox.TabIndex = 8;
            this._dataPropertiesGroupBox.TabStop = false;
            this._dataPropertiesGroupBox.Text = "Data Properties";
            // 
            // _createVariablesRadioButton
            // 
            this._createVariablesRadioButton.AutoSize = true;
            this._createVariablesRadioButton.Location = new System.Drawing.Point(6, 19);
            this._createVariablesRadioButton.Name = "_createVariablesRadioButton";
            this._createVariablesRadioButton.Size = new System.Drawing.Size(101, 17);
            this._createVariablesRadioButton.TabIndex = 5;
            this._createVariablesRadioButton.TabStop = true;
            this._createVariablesRadioButton.Text = "Create variables";
            this._createVariablesRadioButton.UseVisualStyleBackColor = true;
            // 
            // _preloadDataRadioButton
            // 
            this._preloadDataRadioButton.AutoSize = true;
            this._preloadDataRadioButton.Location = new System.Drawing.Point(6, 43);
            this._preloadDataRadioButton.Name = "_preloadDataRadioButton";
            this._preloadDataRadioButton.Size = new System.Drawing.Size(85, 17);
            this._preloadDataRadioButton.TabIndex = 6;
            this._preloadDataRadioButton.TabStop = true;
            this._preloadDataRadioButton.Text = "Preload data";
            this._preloadDataRadioButton.UseVisualStyleBackColor = true;
            // 
            // _filterButton
            // 
            this._filterButton.Location = new System.Drawing.Point(145, 243);
            this._filterButton.Name = "_filterButton";
            this._filterButton.Size = new System.Drawing.Size(75, 23);
            this._filterButton.TabIndex = 7;
            this._filterButton.Text = "Filters";
            this._filterButton.UseVisualStyleBackColor = true;
            this._filterButton.Click += new System.EventHandler(this.FilterButton_Click);
            // 
            // _joinedDataSetsControl
            // 
            this._joinedDataSetsControl.AutoSize = true;
            this._joinedDataSetsControl.IsDefaultContent = false;
            this._joinedDataSetsControl.IsReadOnly = false;
            this._joinedDataSetsControl.Location = new System.Drawing.Point(6, 134);
            this._joinedDataSetsControl.Name = "_joinedDataSetsControl";
            this._joinedDataSetsControl.Size = new System.Drawing.Size(376, 23);
            this._joinedDataSetsControl.TabIndex = 4;
            this._joinedDataSetsControl.JoinedDataSetDialogShow += new System.EventHandler<ContentManager.UI.EntityPropertiesDialogEventArgs>(this.JoinedDataSetsControl_JoinedDataSetDialogShow);
            // 
            // _labelLabel
            // 
            this._labelLabel.AutoSize = true;
            this._labelLabel.Location = new System.Drawing.Point(10, 109);
            this._labelLabel.Name = "_labelLabel";
            this._labelLabel.Size = new System.Drawing.Size(36, 13);
            this._labelLabel.TabIndex = 4;
            this._labelLabel.Text = "&Label:";
            // 
            // _labelTextBox
            // 
            this._labelTextBox.Location = new System.Drawing.Point(145, 106);
            this._labelTextBox.Name = "_labelTextBox";
            this._labelTextBox.Size = new System.Drawing.Size(178, 20);
            this._labelTextBox.TabIndex = 3;
            // 
            // _updateIntervalControl
            // 
            this._updateIntervalControl.AutoSize = true;
            this._updateIntervalControl.IsDefaultContent = false;
            this._updateIntervalControl.IsReadOnly = false;
            this._updateIntervalControl.Location = new System.Drawing.Point(6, 78);
            this._updateIntervalControl.Name = "_updateIntervalControl";
            this._updateIntervalControl.Size = new System.Drawing.Size(375, 26);
            this._updateIntervalControl.TabIndex = 2;
            this._updateIntervalControl.UpdateInterval = System.TimeSpan.Parse("00:00:00");
            // 
            // _urlPropertiesControl
            // 
            this._urlPropertiesControl.AutoSize = true;
            this._urlPropertiesControl.CanClear = true;
            this._urlPropertiesControl.DynamicUrlDialogCaption = null;
            this._urlPropertiesControl.FileDialogFilter = "";
            this._urlPropertiesControl.IsDefaultContent = false;
            this._urlPropertiesControl.IsReadOnly = false;
            this._urlPropertiesControl.Location = new System.Drawing.Point(6, 19);
            this._urlPropertiesControl.Name = "_urlPropertiesControl";
            this._urlPropertiesControl.Size = new System.Drawing.Size(379, 25);
            this._urlPropertiesControl.TabIndex = 0;
            this._urlPropertiesControl.TitleText = "&URL*:";
            this._urlPropertiesControl.ValidExtensions = null;
            this._urlPropertiesControl.StateChanged += new System.EventHandler(this.UrlPropertiesControl_StateChanged);
            // 
            // _dataFormatControl
            // 
            this._dataFormatControl.AutoSize = true;
            this._dataFormatControl.IsDefaultContent = false;
            this._dataFormatControl.IsReadOnly = false;
            this._dataFormatControl.Location = new System.Drawing.Point(6, 48);
            this._dataFormatControl.Name = "_dataFormatControl";
            this._dataFormatControl.Size = new System.Drawing.Size(376, 24);
            this._dataFormatControl.TabIndex = 1;
            // 
            // ChannelResourcesDialog
            // 
            this.AcceptButton = this.okButton;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancelButton;
            this.ClientSize = new System.Drawing.Size(416, 331);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cancelButton);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = global::ContentManager.UI.Properties.Resources.ContentManagerClient;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ChannelResourcesDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Resource Set Properties";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this._dataPropertiesGroupBox.ResumeLayout(false);
            this._dataPropertiesGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        #endregion
    }
}
